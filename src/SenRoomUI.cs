/*
 * Offers, on the room screen, to post one's room to the companion server's room list with a
 * reason. Posting keeps the room id in SVInjector.current_post_room_id, so leaving the room or
 * starting the match removes it again.
 */
using UnityEngine;
using Wizard;
using Wizard.RoomMatch;

namespace MeldeRia
{
	public class SenRoomUI
	{
		private static SenRoomUI instance;
		
		private SenRoomUI()
		{}
		
		public static SenRoomUI GetInstance()
		{
			if(instance==null)
			{
				instance = new SenRoomUI();
			}
			return instance;
		}

		/// <summary>
		/// Builds the widget once under root_label, found again by its child name, and shows it. It
		/// holds one button per RoomReason 0 to 3 and a label with the posted room.
		/// </summary>
		public void CreateRoomUI(UILabel root_label)
		{
			SenResMgr rm = SenResMgr.GetInstance();
			Transform find_transform = root_label.transform.Find("sen_room_ui");
			if(find_transform!=null){
				find_transform.gameObject.SetActive(true);
				return;
			}

			UIWidget room_widget = NGUITools.AddChild<UIWidget>(root_label.gameObject);
			room_widget.name = "sen_room_ui";
			room_widget.transform.localPosition = new Vector3(0, -60, 0);
			room_widget.depth = root_label.depth + 1;

			UILabel title_label = NGUITools.AddChild<UILabel>(room_widget.gameObject);
			title_label.pivot = UIWidget.Pivot.Center;
			title_label.color = Color.white;
			title_label.width = 600;
			title_label.text = rm.GetJsonString("room_text_0");
			title_label.fontSize = 20;
			title_label.transform.localPosition = new Vector3(0, 0, 0);
			title_label.depth = room_widget.depth + 1;

			UILabel posted_label = NGUITools.AddChild<UILabel>(room_widget.gameObject);
			posted_label.pivot = UIWidget.Pivot.Center;
			posted_label.color = Color.yellow;
			posted_label.width = 600;
			posted_label.text = "";
			posted_label.fontSize = 20;
			posted_label.transform.localPosition = new Vector3(0, -80, 0);
			posted_label.depth = room_widget.depth + 1;

			// Captions are indexed by RoomReason; reasons 1 to 3 use the names the room list shows.
			string[] reason_texts = new string[]{
				rm.GetJsonString("room_text_1"),
				rm.GetJsonString("room_text_4"),
				rm.GetJsonString("room_text_5"),
				rm.GetJsonString("room_text_6")
			};
			for(int i=0; i<4; i++){
				int room_reason = i;
				GameObject btn1 = SenUIUtil.GetInstance().CreateButton(room_widget, -240+160*i, -40, 150, 40, null, reason_texts[i], 1, 20);
				EventDelegate.Add(btn1.GetComponent<UIButton>().onClick, 
					() => 
					{
						GameMgr.GetIns().GetSoundMgr().PlaySe(Se.TYPE.GENERAL_CLICK);
						int room_id = RoomBase.ConnectController.RoomId;
						SenHttpMgr.GetInstance().SendAddRoomRequest(room_id, PlayerStaticData.UserName, room_reason);
						SVInjector.GetInstance().current_post_room_id = room_id;
						posted_label.text = string.Format(rm.GetJsonString("room_text_2"), room_id);
					}
				);
			}
		}

		public void HideRoomUI(UILabel root_label)
		{
			Transform find_transform = root_label.transform.Find("sen_room_ui");
			if(find_transform!=null){
				find_transform.gameObject.SetActive(false);
			}
		}
	}
}
