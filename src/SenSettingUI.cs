/*
 * Builds and drives a five-tab settings panel that a logo button on the page menu opens and
 * closes. CreateSettingUI adds the button, and its first click calls CreateSettingMenu. That
 * method builds the frame and all five tabs at once, hides them, and wires tab buttons that show
 * one tab at a time. The singleton holds state shared between calls: the frame, the two tab roots
 * that UpdateLocalReplays and UpdateRooms draw into, the statistics view index, and the room list
 * with its current page. The room tab is fed by a coroutine that polls the server every three
 * seconds and rebuilds the room buttons from each reply, and closing the panel saves the config.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using BestHTTP;
using UnityEngine;
using LitJson;
using Wizard.RoomMatch;

namespace MeldeRia
{
	public class SenSettingUI
	{
		/// <summary>
		/// Created lazily by GetInstance; the click handlers also go through GetInstance(), so they
		/// all reach this same object.
		/// </summary>
		private static SenSettingUI instance;
		/// <summary>
		/// Root of the panel; it stays null until the first click on the menu button builds it,
		/// which is how that click knows to build it only once.
		/// </summary>
		private GameObject setting_frame;
		/// <summary>
		/// Whether the panel is open; each button click flips it, and every CreateSettingUI call
		/// forces it off.
		/// </summary>
		private bool b_show_setting_frame = false;
		/// <summary>
		/// Replay-list tab root, made by SetupSettingTab2; UpdateLocalReplays draws into it.
		/// </summary>
		private GameObject setting_tab2;
		/// <summary>
		/// Room-list tab root; UpdateRooms clears and refills it, and the room-polling coroutines
		/// run on its UIWidget.
		/// </summary>
		private GameObject setting_tab4;

		/// <summary>
		/// Assigned outside this class; indexed by the footer's current index when the panel opens
		/// or closes, and element 2 must be a MyPageItemBattle for joining rooms.
		/// </summary>
		public MyPageItem[] my_page_items;
		/// <summary>
		/// 0 shows the player's class data and 1 the opponent's; the previous/next buttons wrap it
		/// within 0..1.
		/// </summary>
		private int data_statistic_index = 0;
		/// <summary>
		/// Zero-based page of the room list at 21 rooms per page, clamped in UpdateRooms against
		/// the current list size.
		/// </summary>
		private int room_page = 0;
		/// <summary>
		/// Holds the RoomDetail items from the latest server reply; each successful poll replaces
		/// the whole list.
		/// </summary>
		private ArrayList all_room_details = new ArrayList();

		private SenSettingUI()
		{}

		public static SenSettingUI GetInstance()
		{
			if(instance==null)
			{
				instance = new SenSettingUI();
			}
			return instance;
		}

		/// <summary>
		/// Builds the display/options tab: list boxes in two columns of five rows, plus two tip
		/// lines at the bottom. With the 750x450 frame the left column sits at x = -375 + 50 = -325
		/// and the right at x = 50, and the rows step by frame_h/10 = 45 from y = 112.5 down to
		/// -112.5.
		/// </summary>
		private GameObject SetupSettingTab1(UISprite frame_sp)
		{
			UIWidget tab_widget = NGUITools.AddChild<UIWidget>(frame_sp.gameObject);
			tab_widget.depth = frame_sp.depth+1;

			int frame_w = frame_sp.width;
			int frame_h = frame_sp.height;

	
			SenUIUtil uiu = SenUIUtil.GetInstance();
			SenResMgr rm = SenResMgr.GetInstance();

			uiu.AddListBox(tab_widget, frame_w/2*-1+frame_w/15, frame_h/10*2.5f, 30, rm.GetJsonString("setting_tab_1_text_1"), new string[]{
				rm.GetJsonString("setting_tab_1_text_2"),
				rm.GetJsonString("setting_tab_1_text_3"),
				rm.GetJsonString("setting_tab_1_text_26"),
				rm.GetJsonString("setting_tab_1_text_24"),
				rm.GetJsonString("setting_tab_1_text_25")
				}, "language");

			// The font list has two options when gameVer is 1 and three otherwise, so the same
			// stored index picks a different entry in each version.
			if(SenCfgMgr.GetInstance().getCfg().gameVer==1)
				uiu.AddListBox(tab_widget, frame_w/2*-1+frame_w/15, frame_h/10*1.5f, 30, rm.GetJsonString("setting_tab_1_text_4"), new string[]{
					rm.GetJsonString("setting_tab_1_text_6"),
					rm.GetJsonString("setting_tab_1_text_7")
				}, "fontIndex");
			else
				uiu.AddListBox(tab_widget, frame_w/2*-1+frame_w/15, frame_h/10*1.5f, 30, rm.GetJsonString("setting_tab_1_text_4"), new string[]{
					rm.GetJsonString("setting_tab_1_text_5"),
					rm.GetJsonString("setting_tab_1_text_6"),
					rm.GetJsonString("setting_tab_1_text_7")
				}, "fontIndex");

			uiu.AddListBox(tab_widget, frame_w/2*-1+frame_w/15, frame_h/10*0.5f, 30, rm.GetJsonString("setting_tab_1_text_8"), new string[]{
				rm.GetJsonString("ui_disable"),
				rm.GetJsonString("ui_enable")
			}, "replayShowCard");

			uiu.AddListBox(tab_widget, frame_w/2*-1+frame_w/15, frame_h/10*-0.5f, 30, rm.GetJsonString("setting_tab_1_text_9"), new string[]{
				rm.GetJsonString("ui_disable"),
				rm.GetJsonString("ui_enable")
			}, "allConllection");			
			
			uiu.AddListBox(tab_widget, frame_w/2*-1+frame_w/15, frame_h/10*-1.5f, 30, rm.GetJsonString("setting_tab_1_text_30"), new string[]{
				rm.GetJsonString("ui_disable"),
				rm.GetJsonString("ui_enable")
			}, "show2PScore");

			uiu.AddListBox(tab_widget, frame_w/2*-1+frame_w/15, frame_h/10*-2.5f, 30, rm.GetJsonString("setting_tab_1_text_34"), new string[]{
				rm.GetJsonString("ui_disable"),
				rm.GetJsonString("ui_enable")
			}, "showWatchOut");

			uiu.AddListBox(tab_widget, frame_w/15, frame_h/10*2.5f, 30, rm.GetJsonString("setting_tab_1_text_18"), new string[]{
				rm.GetJsonString("ui_disable"),
				rm.GetJsonString("ui_enable")
			}, "showCardWords");

			uiu.AddListBox(tab_widget, frame_w/15, frame_h/10*1.5f, 30, rm.GetJsonString("setting_tab_1_text_22"), new string[]{
				rm.GetJsonString("ui_disable"),
				rm.GetJsonString("ui_enable"),
			}, "senDestruct");

			uiu.AddListBox(tab_widget, frame_w/15, frame_h/10*0.5f, 30, rm.GetJsonString("setting_tab_1_text_28"), new string[]{
				rm.GetJsonString("ui_disable"),
				rm.GetJsonString("setting_tab_1_text_35"),
				rm.GetJsonString("setting_tab_1_text_36")
			}, "showDeckMatches");

			uiu.AddListBox(tab_widget, frame_w/15, frame_h/10*-0.5f, 30, rm.GetJsonString("setting_tab_1_text_29"), new string[]{
				rm.GetJsonString("ui_disable"),
				rm.GetJsonString("ui_enable"),
			}, "showLegendSums");

			uiu.AddListBox(tab_widget, frame_w/15, frame_h/10*-1.5f, 30, rm.GetJsonString("setting_tab_1_text_31"), new string[]{
				rm.GetJsonString("setting_tab_1_text_32"),
				rm.GetJsonString("setting_tab_1_text_33"),
			}, "show2PDeckType");


			// Two tip lines stack at the bottom left: with a frame 450 high this one sits at y =
			// -225 + 15 + 25 = -185, and the red one below it at -210.
			UILabel tips_label_1 = NGUITools.AddChild<UILabel>(tab_widget.gameObject);
			tips_label_1.pivot = UIWidget.Pivot.Left;
			tips_label_1.color = Color.yellow;
			tips_label_1.width = 500;
			tips_label_1.text = rm.GetJsonString("setting_tab_1_text_23");
			tips_label_1.fontSize = 20;
			tips_label_1.transform.localPosition = new Vector3(frame_w/2*-1+frame_w/50, frame_h/2*-1+frame_h/30+25, 0);
			tips_label_1.depth = tab_widget.depth + 1;

			UILabel tips_label_2 = NGUITools.AddChild<UILabel>(tab_widget.gameObject);
			tips_label_2.pivot = UIWidget.Pivot.Left;
			tips_label_2.color = Color.red;
			tips_label_2.width = 500;
			tips_label_2.text = rm.GetJsonString("setting_tab_1_text_14");
			tips_label_2.fontSize = 20;
			tips_label_2.transform.localPosition = new Vector3(frame_w/2*-1+frame_w/50, frame_h/2*-1+frame_h/30, 0);
			tips_label_2.depth = tab_widget.depth + 1;
			
		

			return tab_widget.gameObject;
		}

		/// <summary>
		/// Builds the replay tab. The widget must be stored in setting_tab2 before
		/// UpdateLocalReplays runs, because that method reads the field and takes no parameter.
		/// </summary>
		private GameObject SetupSettingTab2(UISprite frame_sp)
		{
			UIWidget tab_widget = NGUITools.AddChild<UIWidget>(frame_sp.gameObject);
			tab_widget.depth = frame_sp.depth+1;
			setting_tab2 = tab_widget.gameObject;

			UpdateLocalReplays();

			return tab_widget.gameObject;
		}

		/// <summary>
		/// Builds the statistics tab with previous/next buttons that change data_statistic_index
		/// and redraw. Sizes are fixed at 750x450 to match the frame CreateSettingMenu creates, so
		/// the buttons land at x = 210 and 315, y = -190.
		/// </summary>
		private GameObject SetupSettingTab3(UISprite frame_sp)
		{
			SenResMgr rm = SenResMgr.GetInstance();
			int frame_w = 750;
			int frame_h = 450;

			UIWidget tab_widget = NGUITools.AddChild<UIWidget>(frame_sp.gameObject);
			tab_widget.depth = frame_sp.depth+1;

			// The table is drawn before the buttons are added; later redraws keep the buttons by
			// matching their caption text.
			UpdateDataStatistic(frame_sp, tab_widget);

			GameObject pre_btn = SenUIUtil.GetInstance().CreateButton(tab_widget, frame_w/2*-1+585, frame_h/2 - 415, 100, 40, null, rm.GetJsonString("ui_previous"), 1, 20);
			GameObject next_btn = SenUIUtil.GetInstance().CreateButton(tab_widget, frame_w/2*-1+690, frame_h/2 - 415, 100, 40, null, rm.GetJsonString("ui_next"), 1, 20);
			EventDelegate.Add(pre_btn.GetComponent<UIButton>().onClick, 
				() => 
					{
						GameMgr.GetIns().GetSoundMgr().PlaySe(Se.TYPE.GENERAL_CLICK);
						// Stepping back from 0 wraps to 1, and the next handler wraps past 1 to 0,
						// so with two views both buttons simply toggle.
						data_statistic_index--;
					if(data_statistic_index<0){
							data_statistic_index = 1;
						}
						UpdateDataStatistic(frame_sp, tab_widget);
					}
			);
			EventDelegate.Add(next_btn.GetComponent<UIButton>().onClick, 
				() => 
					{
						GameMgr.GetIns().GetSoundMgr().PlaySe(Se.TYPE.GENERAL_CLICK);
						data_statistic_index++;
						if(data_statistic_index>1){
							data_statistic_index = 0;
						}
						UpdateDataStatistic(frame_sp, tab_widget);
					}
			);


			return tab_widget.gameObject;
		}

		/// <summary>
		/// Redraws the statistics table in place. It removes every label in the tab, with its
		/// GameObject, except the previous/next captions, then adds a title and one row for each of
		/// the eight classes chara_1..chara_8, starting at y = 90 with each row 32 units below the last.
		/// </summary>
		public void UpdateDataStatistic(UISprite frame_sp, UIWidget tab_widget)
		{
			string previous_text = SenResMgr.GetInstance().GetJsonString("ui_previous");
			string next_text = SenResMgr.GetInstance().GetJsonString("ui_next");

			UILabel[] children = tab_widget.transform.GetComponentsInChildren<UILabel>();
			foreach(UILabel label in children)
			{
				if(label.text!=previous_text && label.text!=next_text){
					UnityEngine.Object.Destroy(label.gameObject);
				}
			}

			SenResMgr rm = SenResMgr.GetInstance();
			SenSavMgr sm = SenSavMgr.GetInstance();
			int frame_w = 750;
			int frame_h = 450;
			
			// 18% of 750 is 135; the class name starts 100 units left of the first data column,
			// and the second column starts 185 units right of it.
			int split_w = (int)(frame_w*0.18f);

			//tab title
			//================
			UILabel tab_title_label = NGUITools.AddChild<UILabel>(tab_widget.gameObject);
			tab_title_label.pivot = UIWidget.Pivot.Center;
			tab_title_label.color = Color.white;
			tab_title_label.width = 500;
			tab_title_label.text = rm.GetJsonString("data_statistic_title_"+(data_statistic_index+1));
			tab_title_label.overflowMethod = UILabel.Overflow.ResizeFreely;
			tab_title_label.fontSize = 30;
			tab_title_label.transform.localPosition = new Vector3(0, frame_h/2-100, 0);
			tab_title_label.depth = frame_sp.depth + 1;

			if(data_statistic_index<2)
			for(int i=0;i<8;i++){
				string class_name = rm.GetJsonString("chara_"+(i+1));
				// Fields 0 and 1 of the selected side's per-class data become play_sum and
				// all_sum, fields 2 and 3 become win_1_sum and all_win_sum, and the complements
				// come from subtraction.
				int play_sum = data_statistic_index==0?sm.GetPlayerClassFirstData(i+1, 0) : sm.GetOpponentClassFirstData(i+1, 0);
				int all_sum = data_statistic_index==0?sm.GetPlayerClassFirstData(i+1, 1) : sm.GetOpponentClassFirstData(i+1, 1);
				int non_play_sum = all_sum - play_sum;

				int win_1_sum = data_statistic_index==0?sm.GetPlayerClassFirstData(i+1, 2) : sm.GetOpponentClassFirstData(i+1, 2);
				int all_win_sum = data_statistic_index==0?sm.GetPlayerClassFirstData(i+1, 3) : sm.GetOpponentClassFirstData(i+1, 3);
				int non_win_1_sum =  all_win_sum- win_1_sum;
				// Each rate is a truncated percentage, and a zero divisor leaves it at 0. Example:
				// fields 30, 50, 18, 27 give first_rate 60 (30/50), win_2_rate 60 (18/30),
				// non_win_2_rate 45 (9/20) and win_3_rate 54 (27/50); a ratio of 2/3 shows as 66.
				int first_rate = 0;
				if(all_sum>0){
					first_rate = (int)((float)play_sum/all_sum*100f);
				}
				int win_2_rate = 0;
				if(play_sum>0){
					win_2_rate = (int)((float)win_1_sum/play_sum*100f);
				}
				int non_win_2_rate = 0;
				if(non_play_sum>0){
					non_win_2_rate = (int)((float)non_win_1_sum/non_play_sum*100f);
				}
				int win_3_rate = 0;
				if(all_sum>0){
					win_3_rate = (int)((float)all_win_sum/all_sum*100f);
				}


				// The format strings come from the resource file, so their placeholders may refer
				// to at most these arguments: three for the first column and nine for the second,
				// or string.Format throws.
				string txt_1 = string.Format(rm.GetJsonString("data_statistic_1"), first_rate, play_sum, all_sum);
				string txt_2 = string.Format(rm.GetJsonString("data_statistic_2"), win_2_rate,  win_1_sum, play_sum, non_win_2_rate, non_win_1_sum, non_play_sum, win_3_rate, all_win_sum, all_sum);


				//class
				UILabel class_label = NGUITools.AddChild<UILabel>(tab_widget.gameObject);
				class_label.pivot = UIWidget.Pivot.Left;
				class_label.color = Color.white;
				class_label.width = 500;
				class_label.text = class_name;
				class_label.overflowMethod = UILabel.Overflow.ResizeFreely;
				class_label.fontSize = 20;
				class_label.transform.localPosition = new Vector3(frame_w/2*-1-100+split_w, frame_h/2-135-32*i, 0);
				class_label.depth = frame_sp.depth + 1;

				//col1
				UILabel col_1_label = NGUITools.AddChild<UILabel>(tab_widget.gameObject);
				col_1_label.pivot = UIWidget.Pivot.Left;
				col_1_label.color = Color.white;
				col_1_label.width = 500;
				col_1_label.text = txt_1;
				col_1_label.overflowMethod = UILabel.Overflow.ResizeFreely;
				col_1_label.fontSize = 20;
				col_1_label.transform.localPosition = new Vector3(frame_w/2*-1+split_w, frame_h/2-135-32*i, 0);
				col_1_label.depth = frame_sp.depth + 1;

				//col2
				UILabel col_2_label = NGUITools.AddChild<UILabel>(tab_widget.gameObject);
				col_2_label.pivot = UIWidget.Pivot.Left;
				col_2_label.color = Color.white;
				col_2_label.width = 500;
				col_2_label.text = txt_2;
				col_2_label.overflowMethod = UILabel.Overflow.ResizeFreely;
				col_2_label.fontSize = 20;
				col_2_label.transform.localPosition = new Vector3(frame_w/2*-1+185+split_w, frame_h/2-135-32*i, 0);
				col_2_label.depth = frame_sp.depth + 1;
			}






		}
		////////////////////////////////////local replay//////////////////////////////
		public void UpdateLocalReplays()
		{
			// Adds one button per .rep file in the replays folder, five buttons per row; clicking
			// a button loads that file as the current replay.
			int frame_w = 750;
			int frame_h = 450;
			int split_w = (int)(frame_w*0.18f);

			UIWidget tab_widget = setting_tab2.GetComponent<UIWidget>();

			// Application.dataPath with its last segment removed is the folder that holds the data
			// folder, so replays are listed from a "replays" folder beside it.
			string path = Application.dataPath;
			path = path.Substring(0, path.LastIndexOf("/"));
			path += "/replays";

			int index = 0;

			// Directory.GetFiles throws if that folder does not exist; only .rep files get
			// buttons, so index counts replays rather than all files.
			foreach(var fi in Directory.GetFiles(path))
			{
				if(Path.GetExtension(fi)==".rep")
				{
					string file_name = Path.GetFileNameWithoutExtension(fi);
					// A caption is the first four characters of the name, except that names
					// starting with "replay_" show their last six; for example "replay_abc123456"
					// shows "123456".
					string show_name = file_name;
					if(show_name.Length>4)
						show_name = show_name.Substring(0, 4);
					if(file_name.StartsWith("replay_"))
						show_name = file_name.Substring(file_name.Length-6);

					// Grid of five columns: index 7 goes to column 7%5 = 2 (x offset 300) and row
					// 7/5 = 1 (45 units lower).
					GameObject btn1 = SenUIUtil.GetInstance().CreateButton(tab_widget, frame_w/2*-1-61+split_w+frame_w/5*(index%5), frame_h/2 - 100 - 45*(index/5), 120, 40, null, show_name, 1, 20);
					EventDelegate.Add(btn1.GetComponent<UIButton>().onClick, 
					() => 
						{
							// Earlier replay state is cleared before parsing, so it is reset even
							// when the file turns out to belong to another game version.
							SenBattleHelperUI.GetInstance().current_replay_data = null;
							Wizard.Data.ReplayInfo.Items = new List<ReplayInfoItem>();
							// The file is read as JSON; its "data" member is parsed again as JSON
							// into the battle record, and is_win, is_two_pick and format are read
							// from the outer object.
							JsonData replay = JsonMapper.ToObject(SenTool.ReadFromFile("replays/"+file_name+".rep"));
							string replay_data = replay["data"].ToString();
							int game_type = SenCfgMgr.GetInstance().getCfg().gameVer;
							// A file without game_type counts as matching the current gameVer.
							if(replay.Keys.Contains("game_type"))
								game_type = int.Parse(replay["game_type"].ToString());
							// Files from another game version stop here, after the reset above.
							if(SenCfgMgr.GetInstance().getCfg().gameVer==game_type)
							{
								Wizard.Data.ReplayBattleInfo = new ReplayDetailInfo(
									JsonMapper.ToObject(replay_data)
									);
								Wizard.Data.ReplayBattleInfo.is_win = bool.Parse(replay["is_win"].ToString());
								Wizard.Data.ReplayBattleInfo.is_two_pick = bool.Parse(replay["is_two_pick"].ToString());
								string format = replay["format"].ToString();
								// Any other format string leaves CurrentFormat unchanged.
								if(format=="Rotation")
									Wizard.Data.CurrentFormat = Wizard.Format.Rotation;
								else if(format=="Unlimited")
									Wizard.Data.CurrentFormat = Wizard.Format.Unlimited;
								else if(format=="None")
									Wizard.Data.CurrentFormat = Wizard.Format.None;

								// The controller is created last, once ReplayBattleInfo and the
								// format are in place.
								GameMgr.GetIns()._ReplayControl = new Wizard.Replay.ReplayController();
							}
						}
					);
					index++;
				}
			}

		}
		////////////////////////////////////room list//////////////////////////////
		private IEnumerator GetAllRoomDetail()
		{
			// Polls ServerUrl + "rooms" every three seconds until the coroutine stops. Unity stops
			// it when the tab's GameObject is deactivated, which is why callers restart it
			// whenever the tab is shown again. Each request goes out without waiting for the
			// previous reply.
			while (true)
			{
				HTTPRequest req = new HTTPRequest(new System.Uri(SenCfgMgr.ServerUrl +"rooms"), 
					delegate(HTTPRequest request, HTTPResponse response)
					{
						// A failed request, an error status or an empty body leaves the previous
						// room list on screen.
						if (response == null || !response.IsSuccess)
						{
							return;
						}
						if(response.DataAsText==null)
						{
							return;
						}
						// The body is a JSON array of RoomDetail; it replaces the list rather than
						// merging into it, and the page is then redrawn from it.
						List<RoomDetail> details = JsonMapper.ToObject<List<RoomDetail>>(response.DataAsText);
						GetInstance().all_room_details.Clear();
						GetInstance().all_room_details.AddRange(details);

						UpdateRooms();
					});
				req.Send();
				yield return new WaitForSeconds (3);
			}
		}

		public void UpdateRooms()
		{
			// Rebuilds the room tab from scratch: it destroys all children, clamps room_page,
			// shows up to 21 rooms in a three-column grid and adds new previous/next buttons.
			SenResMgr rm = SenResMgr.GetInstance();
			int frame_w = 750;
			int frame_h = 450;
			int split_w = (int)(frame_w*0.32f);
			
			UIWidget tab_widget = setting_tab4.GetComponent<UIWidget>();

			string previous_text = SenResMgr.GetInstance().GetJsonString("ui_previous");
			string next_text = SenResMgr.GetInstance().GetJsonString("ui_next");

			// Every child is destroyed, the paging buttons included, which is why they are
			// recreated at the end.
			NGUITools.DestroyChildren(tab_widget.transform);

			int index = 0;


			// Clamp to the last page. With 45 rooms the maximum is 45/21 = 2, which shows 45%21 =
			// 3 rooms. With 42 rooms 2*21 equals the count, so the page drops to 1 and shows rooms
			// 21..41. With no rooms the page goes to -1 and is raised back to 0, which shows an
			// empty range.
			if(GetInstance().room_page>GetInstance().all_room_details.Count/21)
				GetInstance().room_page=GetInstance().all_room_details.Count/21;
			if(GetInstance().room_page*21==GetInstance().all_room_details.Count)
				GetInstance().room_page--;
			if(GetInstance().room_page<0)
				GetInstance().room_page=0;

			ArrayList show_details = new ArrayList();
			// A full page takes 21 items; otherwise the clamping above makes this the last page,
			// which holds Count%21 items.
			if(GetInstance().room_page*21+21<=GetInstance().all_room_details.Count)
				show_details = GetInstance().all_room_details.GetRange(GetInstance().room_page*21, 21);
			else
				show_details = GetInstance().all_room_details.GetRange(GetInstance().room_page*21, GetInstance().all_room_details.Count%21);

			// The prefixes are indexed by RoomReason, so RoomReason must be 0..3; 0 adds no
			// prefix.
			string[] room_reason_text = new string[]{
				"",
				"[" + SenResMgr.GetInstance().GetJsonString("room_text_4") + "] ",
				"[" + SenResMgr.GetInstance().GetJsonString("room_text_5") + "] ",
				"[" + SenResMgr.GetInstance().GetJsonString("room_text_6") + "] "
			};
			foreach(RoomDetail room in show_details)
			{
				// split_w is 240 here; index 5 lands in column 2 (x = -250 + 500 = 250) and row 1
				// (y = 125 - 45 = 80).
				GameObject btn1 = SenUIUtil.GetInstance().CreateButton(tab_widget, frame_w/2*-1-115+split_w+frame_w/3*(index%3), frame_h/2 - 100 - 45*(index/3), split_w, 40, null, room_reason_text[room.RoomReason] +room.RoomOwner, 1, 20);
				EventDelegate.Add(btn1.GetComponent<UIButton>().onClick, 
					() => 
					{
						GameMgr.GetIns().GetSoundMgr().PlaySe(Se.TYPE.GENERAL_CLICK);
						// Joins as a guest with no format rule and passes the room id as a string.
						RoomConnectController.InitializeParameter param 
						= new RoomConnectController.InitializeParameter(
							Wizard.RoomMatch.RoomConnectController.eMODE.PLAY_WITH_GUEST,
							Wizard.RoomMatch.RoomConnectController.eRule.FORMAT_NONE,
							room.RoomId +"",
							Wizard.Format.None
							);
						
						// The join coroutine runs on the tab widget; the cast throws if
						// my_page_items[2] is not a MyPageItemBattle.
						tab_widget.StartCoroutine(((MyPageItemBattle)my_page_items[2]).JoinRoom(param, false, null));
						SVInjector.GetInstance().current_join_room_id = room.RoomId;
				}
					);

				index++;
			}

			// The paging buttons are recreated on every redraw, and each pass wires fresh handlers
			// to the fresh buttons.
			GameObject pre_btn = SenUIUtil.GetInstance().CreateButton(tab_widget, frame_w/2*-1+585, frame_h/2 - 415, 100, 40, null, rm.GetJsonString("ui_previous"), 1, 20);
			GameObject next_btn = SenUIUtil.GetInstance().CreateButton(tab_widget, frame_w/2*-1+690, frame_h/2 - 415, 100, 40, null, rm.GetJsonString("ui_next"), 1, 20);
			EventDelegate.Add(pre_btn.GetComponent<UIButton>().onClick, 
				() => 
				{
					GameMgr.GetIns().GetSoundMgr().PlaySe(Se.TYPE.GENERAL_CLICK);
					// Going back stops at page 0; the upper bound is applied on the next button
					// and again during the redraw.
					GetInstance().room_page--;
					if(GetInstance().room_page<0)
						GetInstance().room_page=0;
					UpdateRooms();
				}
			);
			EventDelegate.Add(next_btn.GetComponent<UIButton>().onClick, 
				() => 
				{
					GameMgr.GetIns().GetSoundMgr().PlaySe(Se.TYPE.GENERAL_CLICK);
					GetInstance().room_page++;
					if(GetInstance().room_page>GetInstance().all_room_details.Count/21)
						GetInstance().room_page=GetInstance().all_room_details.Count/21;
					if(GetInstance().room_page*21==GetInstance().all_room_details.Count)
						GetInstance().room_page--;
					if(GetInstance().room_page<0)
						GetInstance().room_page=0;
					UpdateRooms();
				}
			);
		}

		/// <summary>
		/// Builds the room tab and draws it from whatever rooms are already held; polling starts
		/// only when the tab is shown.
		/// </summary>
		private GameObject SetupSettingTab4(UISprite frame_sp)
		{
			UIWidget tab_widget = NGUITools.AddChild<UIWidget>(frame_sp.gameObject);
			tab_widget.depth = frame_sp.depth+1;
			// Must be set before UpdateRooms, which reads setting_tab4.
			setting_tab4 = tab_widget.gameObject;

			UpdateRooms();

			return tab_widget.gameObject;
		}

		private GameObject SetupSettingTab5(UISprite frame_sp)
		{
			SenResMgr rm = SenResMgr.GetInstance();

			UIWidget tab_widget = NGUITools.AddChild<UIWidget>(frame_sp.gameObject);
			tab_widget.depth = frame_sp.depth+1;

			UILabel tab_title_label = NGUITools.AddChild<UILabel>(tab_widget.gameObject);
			tab_title_label.pivot = UIWidget.Pivot.Center;
			tab_title_label.color = Color.white;
			tab_title_label.width = 500;
			tab_title_label.text = rm.GetJsonString("ui_under_development");
			tab_title_label.fontSize = 30;
			tab_title_label.transform.localPosition = new Vector3(0, 0, 0);
			tab_title_label.depth = frame_sp.depth + 1;

			return tab_widget.gameObject;
		}

		/// <summary>
		/// frame
		/// </summary>
		private void CreateSettingMenu(GameObject root, float x, float y)
		{
			// Builds the 750x450 frame under root, then all five tabs, then the tab strip; every
			// tab is built now and hidden, so switching tabs only toggles visibility.
			SenResMgr rm = SenResMgr.GetInstance();

			UISprite frame_sp = NGUITools.AddChild<UISprite>(root);
			setting_frame = frame_sp.gameObject;
			setting_frame.transform.localPosition = new Vector3(x, y, -10);
			frame_sp.atlas = SenUIUtil.GetInstance().common_atlas;
			frame_sp.spriteName = "frame_02";
			// One depth level above the top bar's name label, so the frame draws over it.
			frame_sp.depth = MyPageMenu.Instance.TopBar.NameLabel.depth + 1;
			frame_sp.width = 750;
			frame_sp.height = 450;
			setting_frame.AddComponent<BoxCollider>();
			// The collider is 1500x900 and centred 450 below the frame centre, so it covers local
			// x -750..750 and y -900..0.
			setting_frame.GetComponent<BoxCollider>().size = new Vector2(frame_sp.width*2, frame_sp.height*2);
			setting_frame.GetComponent<BoxCollider>().center = new Vector2(0, frame_sp.height*-1);


			//title
			//================
			UILabel title_label = NGUITools.AddChild<UILabel>(setting_frame);
			title_label.pivot = UIWidget.Pivot.Center;
			title_label.color = Color.white;
			title_label.width = 500;
			title_label.text = rm.GetJsonString("setting_menu_text_1");
			title_label.fontSize = 30;
			title_label.transform.localPosition = new Vector3(0, frame_sp.height/2-17, 0);
			title_label.depth = frame_sp.depth + 1;

			//tabs
			//================
			GameObject[] tab_objs = new GameObject[5];
			// The tab setups fill setting_tab2 and setting_tab4, which the later refresh calls
			// read.
			tab_objs[0] = GetInstance().SetupSettingTab1(frame_sp);
			tab_objs[1] = GetInstance().SetupSettingTab2(frame_sp);
			tab_objs[2] = GetInstance().SetupSettingTab3(frame_sp);
			tab_objs[3] = GetInstance().SetupSettingTab4(frame_sp);
			tab_objs[4] = GetInstance().SetupSettingTab5(frame_sp);

			// All tabs start hidden; tab 0 is shown at the end.
			for(int i=0; i<5; i++){
				tab_objs[i].SetActive(false);
			}

			UIButton[] tab_buttons = new UIButton[5];
			string[] tab_names = new string[]{
				rm.GetJsonString("setting_menu_text_2"),
				rm.GetJsonString("setting_menu_text_3"),
				rm.GetJsonString("setting_menu_text_4"),
				rm.GetJsonString("setting_menu_text_5"),
				rm.GetJsonString("setting_menu_text_6"),
			};
			int frame_w = frame_sp.width;
			int frame_h = frame_sp.height;
			// Tab buttons are 135 wide and 37 high; button i sits at x = -301 + 150*i, so the five
			// buttons span the frame.
			int split_w = (int)(frame_w*0.18f);
			int split_h = frame_h/12;

			for(int i=0; i<5; i++){
				GameObject btn1 = SenUIUtil.GetInstance().CreateButton(frame_sp, frame_w/2*-1-61+split_w+frame_w/5*i, frame_h/2 - 53, split_w, split_h, null, tab_names[i]);
				tab_buttons[i] = btn1.GetComponent<UIButton>();
				EventDelegate.Add(tab_buttons[i].onClick, 
					() => 
						{
							GameMgr.GetIns().GetSoundMgr().PlaySe(Se.TYPE.GENERAL_CLICK);
							for(int j=0; j<5; j++){
								// UIButton.current tells which button fired, so one shared handler
								// serves all five.
								if(UIButton.current==tab_buttons[j]){
									bool b_collect_room = false;
									// Room polling starts only when tab 3 goes from hidden to
									// shown; clicking it while it is already visible does not
									// start a second polling loop.
									if(j==3 && tab_objs[j].activeInHierarchy==false){
										b_collect_room = true;
									}

									// The selected tab uses the 02 sprite for every state; the
									// others go back to 01, with a separate pressed sprite.
									tab_buttons[j].normalSprite = "btn_common_02_m_off";
									tab_buttons[j].hoverSprite = "btn_common_02_m_off";
									tab_buttons[j].pressedSprite = "btn_common_02_m_off";
									tab_objs[j].SetActive(true);
									if(b_collect_room){
										tab_objs[j].GetComponent<UIWidget>().StartCoroutine(GetAllRoomDetail());
									}
								}else{
									tab_buttons[j].normalSprite = "btn_common_01_m_off";
									tab_buttons[j].hoverSprite = "btn_common_01_m_off";
									tab_buttons[j].pressedSprite = "btn_common_01_m_on";
									tab_objs[j].SetActive(false);
								}
							}
						}
				);
			}
			// Tab 0 starts selected, with the same sprites the click handler gives a selected tab.
			tab_buttons[0].normalSprite = "btn_common_02_m_off";
			tab_buttons[0].hoverSprite = "btn_common_02_m_off";
			tab_buttons[0].pressedSprite = "btn_common_02_m_off";
			tab_objs[0].SetActive(true);
		}

		/// <summary>
		/// menu btn
		/// </summary>
		public void CreateSettingUI(UIWidget root_widget)
		{


			// Adds the round logo button that opens and closes the panel; the panel itself is
			// built on the first click.
			GameObject menu_btn = SenUIUtil.GetInstance().CreateButton(root_widget, 274, -13, 90, 90, 
				"ui/logo/logo_circle",
				null, 
				4, 0);

			UIButton menu_btn_btn = menu_btn.GetComponent<UIButton>();

			// State on the singleton persists between calls, so a panel left open is hidden and
			// the flag reset before the new button is wired.
			if(b_show_setting_frame){
				b_show_setting_frame=false;
				if(setting_frame!=null)
					setting_frame.SetActive(false);
			}

			EventDelegate.Add(menu_btn_btn.onClick, () => {
				GameMgr.GetIns().GetSoundMgr().PlaySe(Se.TYPE.GENERAL_CLICK);
				// First click only: builds the menu on the page menu object at (0, -10).
				if(setting_frame==null){
					GetInstance().CreateSettingMenu(MyPageMenu.Instance.gameObject, 0, -10);
				}

				b_show_setting_frame = !b_show_setting_frame;
				setting_frame.SetActive(b_show_setting_frame);

				if(b_show_setting_frame){
					menu_btn_btn.normalSprite = "btn_decision_04_on";
					// Opening the panel hides the page item for the current footer index; closing
					// it shows that item again.
					my_page_items[UIManager.GetInstance()._Footer.CurrentIndex].Hide();


					// Closing the panel stopped any polling coroutine on the room tab, so polling
					// restarts if that tab is the visible one.
					if(setting_tab4.activeInHierarchy){
						setting_tab4.GetComponent<UIWidget>().StartCoroutine(GetAllRoomDetail());
					}

				}else{
					menu_btn_btn.normalSprite = "btn_decision_04_off";
					my_page_items[UIManager.GetInstance()._Footer.CurrentIndex].Show(false);
					// Settings are saved only when the panel is closed with this button.
					SenCfgMgr.GetInstance().saveCfg();
				}

				

			});
		}
	}
}
