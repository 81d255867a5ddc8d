/*
 * Holds one room's id, owner and reason, as SendAddRoomRequest posts them.
 */
namespace MeldeRia
{
	class RoomDetail
	{
		public int RoomId;
		public string RoomOwner;
		public int RoomReason;
	}
}
