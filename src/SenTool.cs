/*
 * Converts Chinese text between simplified and traditional forms one character at a time, reads
 * and writes text files in the folder that holds the game's data folder, and draws the draft-mode
 * helper and dropdown setting menus with NGUI. SenTwoPickHelperUI and SenUIUtil are lazily created
 * singletons. Draw2PickHelperUI must run before any score or list update, because it creates the
 * labels those updates write into. It also relies on SenUIUtil.common_atlas and
 * SenUIUtil.CreateButton. Dropdown choices are stored by writing the chosen index, through
 * reflection, into the field of the SenCfg object named by the setting tag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using Wizard;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;
using Wizard.Battle;

namespace MeldeRia
{
    
    public partial class SenTool
    {
        
        public static void Log(string s)
        {

        }

        /// <summary>
        /// Each character in the unified CJK range from '一' to '龥' is replaced by the entry of
        /// Traditional at its offset from '一'. For example, '一' itself reads index 0. Characters
        /// outside the range, such as Latin letters, digits and punctuation, are copied unchanged.
        /// The string keeps its length, because only single chars are swapped in place.
        /// </summary>
        public static string CHS2CHT(string text)
        {
            StringBuilder btext = new StringBuilder(text);
            for (int i = 0; i < text.Length; i++)
            {
                char ch = text[i];
                if (ch >= '一' && ch <= '龥')
                {
                    char z = Traditional[ch - '一'];
                    // The buffer is only written when the table gives a different character;
                    // characters that map to themselves are left as they are.
                    if (z != ch)
                    {
                        btext[i] = z;
                    }
                }
            }
            return btext.ToString();
        }
        /// <summary>
        /// This mirrors CHS2CHT but looks characters up in Simplified, using the same offset from
        /// '一'. The two tables are separate, so running one conversion and then the other gives
        /// back the input only where the tables agree.
        /// </summary>
        public static string CHT2CHS(string text)
        {
            StringBuilder btext = new StringBuilder(text);
            for (int i = 0; i < text.Length; i++)
            {
                char ch = text[i];
                if (ch >= '一' && ch <= '龥')
                {
                    char z = Simplified[ch - '一'];
                    if (z != ch)
                    {
                        btext[i] = z;
                    }
                }
            }
            return btext.ToString();
        }

        /// <summary>
        /// The path is resolved against the parent of Application.dataPath. For example, with a
        /// dataPath of "C:/Game/Game_Data", a file_name of "mods/a.txt" becomes
        /// "C:/Game/mods/a.txt". The containing folder is created first, so nested relative names
        /// work. Without append the file is overwritten. With append, text is added to an existing
        /// file.
        /// </summary>
        public static void WriteToFile(string file_name, string content, bool append = false)
        {
            string file_path = UnityEngine.Application.dataPath;
            // Cutting at the last "/" and adding one back keeps the trailing slash, so file_name
            // must be relative and must not start with "/".
            file_path = file_path.Substring(0, file_path.LastIndexOf("/")) + "/";
            string the_path = file_path + file_name;
            // This gives the folder part of the full path. If file_name has no "/", the result is
            // the game folder itself without its trailing slash, and that folder already exists.
            the_path = the_path.Substring(0, the_path.LastIndexOf("/"));
            if (!Directory.Exists(the_path))
            {
                Directory.CreateDirectory(the_path);
            }
            StreamWriter sw = null;
            // A missing file is created with File.CreateText. An existing file is opened with the
            // append flag, which either truncates it or adds to its end.
            if (!File.Exists(file_path + file_name))
            {
                sw = File.CreateText(file_path + file_name);
            }
            else
            {
                sw = new StreamWriter(file_path + file_name, append);
            }
            if (sw != null)
            {
                sw.Write(content);
                sw.Close();
            }
        }

        /// <summary>
        /// This resolves file_name against the same parent folder that WriteToFile uses, so a file
        /// written there can be read back by the same relative name. It returns null when the file
        /// is absent, and callers must treat null as "not found" rather than as empty text.
        /// </summary>
        public static String ReadFromFile(string file_name)
        {
            string file_path = UnityEngine.Application.dataPath;
            file_path = file_path.Substring(0, file_path.LastIndexOf("/")) + "/";
            if (!File.Exists(file_path + file_name))
            {
                return null;
            }
            StreamReader sr = new StreamReader(file_path + file_name);
            if (sr != null)
            {
                string text = sr.ReadToEnd();
                sr.Close();
                return text;
            }
            return null;
        }

    }

    /// <summary>
    /// This holds the draft-mode overlay: four score labels for the offered cards, and a toggleable
    /// table of high-scoring cards grouped by cost, each with how many more picks its kind still
    /// allows. Offered cards arrive one at a time through UpdateTwoPickScore. The picks made so far
    /// come in through selected_card_ids, and the class comes in through current_class_clan.
    /// </summary>
    public class SenTwoPickHelperUI
    {

        private static SenTwoPickHelperUI instance;

        /// <summary>
        /// There is one label per cost from 0 to 10. UpdateCardList writes the cards of cost i into
        /// entry i.
        /// </summary>
        private UILabel[] card_list_labels = new UILabel[11];

        private UILabel yellow_text;
        private UILabel card_left_1_label;
        private UILabel card_left_2_label;
        private UILabel card_right_1_label;
        private UILabel card_right_2_label;

        /// <summary>
        /// These are the four currently offered card ids, filled by index from 0 to 3 in
        /// UpdateTwoPickScore.
        /// </summary>
        private int[] card_ids;

        private bool show_card_list = false;

        /// <summary>
        /// This is passed to GetCurrent2PCardList to choose which candidate cards the list shows.
        /// </summary>
        public CardBasePrm.ClanType current_class_clan = CardBasePrm.ClanType.FREE;

        public List<int> selected_card_ids;

        /// <summary>
        /// These are the remaining allowances per card kind. The defaults apply until
        /// selected_card_ids is set, and UpdateCardList then recomputes them. Their values persist
        /// between calls.
        /// </summary>
        private int gold_sum = 2;
        private int bronze_sum = 6;
        private int silver_sum = 3;
        private int common_sum = 4;

        private SenTwoPickHelperUI() {
            card_ids = new int[4];
            for (int i = 0; i < 4; i++)
            {
                card_ids[i] = 0;
            }
        }
        public static SenTwoPickHelperUI GetInstance() {
            if (instance == null)
            {
                instance = new SenTwoPickHelperUI();
            }
            return instance;
        }

        /// <summary>
        /// The widgets are built only on the first call for a given root; the check is whether a
        /// child named "2PickYellowText" already exists there. Every call, including later ones,
        /// then shows or hides the hint text and the four score labels according to the show2PScore
        /// setting. The card list panel starts hidden unless it was left open by an earlier toggle.
        /// </summary>
        public void Draw2PickHelperUI(UIWidget root)
        {
            // Only the yellow hint label is given a name, so it alone marks the whole set of
            // widgets as already built.
            if (root.transform.Find("2PickYellowText") == null)
            {
                SenResMgr res = SenResMgr.GetInstance();

                //显示文字
                yellow_text = NGUITools.AddChild<UILabel>(root.gameObject);
                yellow_text.name = "2PickYellowText";
                yellow_text.transform.localScale = new Vector3(1f, 1f, 1f);
                yellow_text.pivot = UIWidget.Pivot.Left;
                yellow_text.color = Color.yellow;
                yellow_text.width = 1500;
                yellow_text.text = res.GetJsonString("two_pick_text_1");
                yellow_text.fontSize = 20;
                yellow_text.transform.localPosition = new Vector3(80, -40, 0f);
                yellow_text.depth = root.depth + 1;

                // The four score labels sit as two outer ones at y 145 and two inner ones at y
                // 110. They start with the same placeholder text that DrawTwoPickScore uses for a
                // score of 0.
                card_left_1_label = NGUITools.AddChild<UILabel>(root.gameObject);
                card_left_1_label.transform.localScale = new Vector3(1f, 1f, 1f);
                card_left_1_label.pivot = UIWidget.Pivot.Center;
                card_left_1_label.color = Color.red;
                card_left_1_label.width = 500;
                card_left_1_label.text = res.GetJsonString("two_pick_text_2");
                card_left_1_label.fontSize = 50;
                card_left_1_label.transform.localPosition = new Vector3(-435, 145, 0f);
                card_left_1_label.depth = root.depth + 1;

                card_left_2_label = NGUITools.AddChild<UILabel>(root.gameObject);
                card_left_2_label.transform.localScale = new Vector3(1f, 1f, 1f);
                card_left_2_label.pivot = UIWidget.Pivot.Center;
                card_left_2_label.color = Color.red;
                card_left_2_label.width = 500;
                card_left_2_label.text = res.GetJsonString("two_pick_text_2");
                card_left_2_label.fontSize = 50;
                card_left_2_label.transform.localPosition = new Vector3(-230, 110, 0f);
                card_left_2_label.depth = root.depth + 1;

                card_right_1_label = NGUITools.AddChild<UILabel>(root.gameObject);
                card_right_1_label.transform.localScale = new Vector3(1f, 1f, 1f);
                card_right_1_label.pivot = UIWidget.Pivot.Center;
                card_right_1_label.color = Color.red;
                card_right_1_label.width = 500;
                card_right_1_label.text = res.GetJsonString("two_pick_text_2");
                card_right_1_label.fontSize = 50;
                card_right_1_label.transform.localPosition = new Vector3(230, 110, 0f);
                card_right_1_label.depth = root.depth + 1;

                card_right_2_label = NGUITools.AddChild<UILabel>(root.gameObject);
                card_right_2_label.transform.localScale = new Vector3(1f, 1f, 1f);
                card_right_2_label.pivot = UIWidget.Pivot.Center;
                card_right_2_label.color = Color.red;
                card_right_2_label.width = 500;
                card_right_2_label.text = res.GetJsonString("two_pick_text_2");
                card_right_2_label.fontSize = 50;
                card_right_2_label.transform.localPosition = new Vector3(435, 145, 0f);
                card_right_2_label.depth = root.depth + 1;

                UISprite list_bg = NGUITools.AddChild<UISprite>(root.gameObject);
                list_bg.atlas = SenUIUtil.GetInstance().common_atlas;
                list_bg.spriteName = "frame_02";
                list_bg.width = 700;
                list_bg.height = 550;
                list_bg.transform.localPosition = new Vector3(0, 305, 0f);
                list_bg.depth = root.depth + 1;
                // This lays out 11 cost columns in two rows of six. Column i%6 gives x = -300 +
                // 120*(i%6), and row i/6 drops y by 275. For example, i = 7 lands at x -180 in the
                // second row. Each header shows its cost number followed by a localized suffix.
                for (int i = 0; i < 11; i++)
                {
                    UILabel list_label = NGUITools.AddChild<UILabel>(list_bg.gameObject);
                    list_label.transform.localScale = new Vector3(1f, 1f, 1f);
                    list_label.pivot = UIWidget.Pivot.Center;
                    list_label.color = Color.yellow;
                    list_label.width = 65;
                    list_label.text = i + SenResMgr.GetInstance().GetJsonString("2p_text_1");
                    list_label.fontSize = 25;
                    list_label.transform.localPosition = new Vector3(-300 + 120 * (i % 6), 250 - 275 * (i / 6), 0f);
                    list_label.depth = root.depth + 1;

                    card_list_labels[i] = NGUITools.AddChild<UILabel>(list_bg.gameObject);
                    card_list_labels[i].transform.localScale = new Vector3(1f, 1f, 1f);
                    card_list_labels[i].pivot = UIWidget.Pivot.Top;
                    card_list_labels[i].color = Color.white;
                    card_list_labels[i].width = 120;
                    card_list_labels[i].height = 300;

                    card_list_labels[i].text = "";
                    card_list_labels[i].fontSize = 15;
                    card_list_labels[i].overflowMethod = UILabel.Overflow.ShrinkContent;
                    // The list label has a top pivot and sits 15 units below its header.
                    // ShrinkContent scales the font down when a column holds more names than fit
                    // in the 120 by 300 area.
                    card_list_labels[i].transform.localPosition = new Vector3(-300 + 120 * (i % 6), 235 - 275 * (i / 6), 0f);
                    card_list_labels[i].depth = root.depth + 1;
                }
                if (!show_card_list)
                {
                    list_bg.gameObject.SetActive(false);
                }

                // The toggle button flips show_card_list and rebuilds the list text before showing
                // the panel, so the counts are current when it opens.
                EventDelegate.Add(SenUIUtil.GetInstance().CreateButton(root, 410, 550, 100, 30, null, SenResMgr.GetInstance().GetJsonString("2p_text_2"),1).GetComponent<UIButton>().onClick, new EventDelegate.Callback(delegate {
                    GameMgr.GetIns().GetSoundMgr().PlaySe(Se.TYPE.MENU_OK);
                    show_card_list = !show_card_list;
                    UpdateCardList();
                    list_bg.gameObject.SetActive(show_card_list);
                }));

            }
            if (SenCfgMgr.GetInstance().getCfg().show2PScore == 1)
            {
                yellow_text.gameObject.SetActive(true);
                card_left_1_label.gameObject.SetActive(true);
                card_left_2_label.gameObject.SetActive(true);
                card_right_1_label.gameObject.SetActive(true);
                card_right_2_label.gameObject.SetActive(true);
            }
            else
            {
                yellow_text.gameObject.SetActive(false);
                card_left_1_label.gameObject.SetActive(false);
                card_left_2_label.gameObject.SetActive(false);
                card_right_1_label.gameObject.SetActive(false);
                card_right_2_label.gameObject.SetActive(false);
            }

        }
        /// <summary>
        /// Thresholds are strict lower bounds checked from the top. For example, 91 gets the first
        /// color, 86 the second, 85 falls to the third, and 60 or less is gray.
        /// </summary>
        private Color GetScoreColor(int score)
        {
            if (score > 90)
            {
                return new Color(1f, 0.84313726f, 0f);
            }
            else if (score > 85)
            {
                return new Color(0.48235294f, 0.40784314f, 0.93333334f);
            }
            else if (score > 80)
            {
                return new Color(1f, 0.7254902f, 0.05882353f);
            }
            else if (score > 75)
            {
                return Color.white;
            }
            else if (score > 70)
            {
                return Color.green;
            }
            else if (score > 60)
            {
                return Color.cyan;
            }
            else
            {
                return Color.gray;
            }
        }

        /// <summary>
        /// A score of 0 is shown as the placeholder text in red instead of a number. The four
        /// labels are created together, so checking one of them for null covers all four.
        /// </summary>
        private void DrawTwoPickScore(int left1, int left2, int right1, int right2)
        {
            SenResMgr res = SenResMgr.GetInstance();
            if (card_left_1_label != null)
            {
                card_left_1_label.text = left1 + "";
                card_left_1_label.color = GetScoreColor(left1);
                if (left1 == 0)
                {
                    card_left_1_label.text = res.GetJsonString("two_pick_text_2");
                    card_left_1_label.color = Color.red;
                }

                card_left_2_label.text = left2 + "";
                card_left_2_label.color = GetScoreColor(left2);
                if (left2 == 0)
                {
                    card_left_2_label.text = res.GetJsonString("two_pick_text_2");
                    card_left_2_label.color = Color.red;
                }
                card_right_1_label.text = right1 + "";
                card_right_1_label.color = GetScoreColor(right1);
                if (right1 == 0)
                {
                    card_right_1_label.text = res.GetJsonString("two_pick_text_2");
                    card_right_1_label.color = Color.red;
                }
                card_right_2_label.text = right2 + "";
                card_right_2_label.color = GetScoreColor(right2);
                if (right2 == 0)
                {
                    card_right_2_label.text = res.GetJsonString("two_pick_text_2");
                    card_right_2_label.color = Color.red;
                }
            }
        }

        /// <summary>
        /// This shortens a card name to a fixed four-character cell. First it removes
        /// "[rub&lt;...&gt;]" and "[/rub]" markup tags while keeping the text between them. Then it
        /// drops one of the two listed four-character prefixes, and keeps only what follows the
        /// first "・" unless that mark is the first character. Finally it cuts the name to four
        /// characters, or pads it with four spaces for each missing character. For example, a
        /// two-character name gains eight spaces.
        /// </summary>
        private string DoWithCardName(string t_name)
        {
            t_name = System.Text.RegularExpressions.Regex.Replace(t_name, @"\[rub\<.*?\>\]", "");
            t_name = System.Text.RegularExpressions.Regex.Replace(t_name, @"\[\/rub\]", "");

            if (t_name.StartsWith("玛纳里亚") || t_name.StartsWith("瑪納裏亞"))
            {
                t_name = t_name.Substring(4);
            }
            if (t_name.IndexOf("・") > 0)
            {
                t_name = t_name.Substring(t_name.IndexOf("・") + 1);
            }
            if (t_name.Length > 4)
            {
                t_name = t_name.Substring(0, 4);
            }
            else
            {
                int len = t_name.Length;
                // The bound uses len, captured before the loop, so the padding added inside does
                // not change how many times the loop runs.
                for (int i = 0; i < 4 - len; i++)
                {
                    t_name += "    ";
                }
            }

            return t_name;
        }

        /// <summary>
        /// This rebuilds the per-cost list. Picks so far, skipping the first entry, are counted as
        /// bronze, silver or neutral, and the allowances are reduced by half of each count. Then
        /// every candidate scoring 85 or more whose kind still has a positive allowance is added
        /// under its cost as "name x allowance". Before this is called, Draw2PickHelperUI must have
        /// filled card_list_labels.
        /// </summary>
        private void UpdateCardList()
        {
            string[] list_strs = new string[11] { "", "", "", "", "", "", "", "", "", "", "" };

            if (selected_card_ids != null)
            {
                int bronze_cnt = 0;
                int silver_cnt = 0;
                int common_cnt = 0;
                int order = 0;
                foreach (int cid in selected_card_ids)
                {
                    order++;
                    // The first entry of selected_card_ids never counts toward any allowance.
                    if (order == 1)
                    {
                        continue;
                    }
                    CardMaster.CardParameter cp = CardMaster.GetInstance().GetCardParameterFromId(cid);
                    if (cp.Clan != CardBasePrm.ClanType.FREE)
                    {
                        // Class cards below rarity 2 count as bronze and rarity 2 as silver.
                        // Higher rarities are not counted here, and every neutral card counts as
                        // common whatever its rarity.
                        if (cp.Rarity < 2)
                        {
                            bronze_cnt++;
                        }
                        else if (cp.Rarity == 2)
                        {
                            silver_cnt++;
                        }
                    }
                    else
                    {
                        common_cnt++;
                    }
                    
                }
                // The counts are halved with integer division. For example, 5 bronze picks give 6
                // - 2 = 4, and 12 or more give 0 or less, which hides bronze cards.
                bronze_sum = 6 - bronze_cnt / 2;
                silver_sum = 3 - silver_cnt / 2;
                common_sum = 4 - common_cnt / 2;
                // Once the list holds any entry, even just the skipped first one, the gold
                // allowance is fixed at 1.
                if (order > 0)
                {
                    gold_sum = 1;
                }
            }

            System.Collections.ArrayList card_ids = SenResMgr.GetInstance().GetCurrent2PCardList(current_class_clan);


            foreach (int cid in card_ids)
            {
                int real_cid = cid;
                // An odd id is mapped to the even id just below it, and both the score and the
                // card data are read for that even id.
                if (cid % 2 == 1)
                {
                    real_cid = cid - 1;
                }
                int card_score = SenResMgr.GetInstance().GetCard2PScore(real_cid);
                if (card_score >= 85)
                {
                    CardMaster.CardParameter cp = CardMaster.GetInstance().GetCardParameterFromId(real_cid);
                    int card_sum = 0;

                    int card_color = 0;
                    // The name color comes from the score. Scores 90 to 93 are drawn green, 94 and
                    // up red, and 85 to 89 stay in the label's default white.
                    if (card_score > 89 && card_score < 94)
                    {
                        card_color = 1;
                    }
                    else if(card_score >= 94)
                    {
                        card_color = 2;
                    }
                        

                    if (cp.Clan != CardBasePrm.ClanType.FREE)
                    {
                        if (cp.Rarity < 2)
                        {
                            card_sum = bronze_sum;
                        }
                        else if (cp.Rarity == 2)
                        {
                            card_sum = silver_sum;
                        }
                        else
                        {
                            card_sum = gold_sum;
                        }
                    }
                    else
                    {
                        // Neutral cards use the gold allowance only above rarity 3. All other
                        // neutral cards draw on the common allowance.
                        if (cp.Rarity > 3)
                        {
                            card_sum = gold_sum;
                        }
                        else
                        {
                            card_sum = common_sum;
                        }
                    }

                    if (card_sum > 0)
                    {
                        string card_name = DoWithCardName(cp.CardName);
                        if (card_color == 1)
                        {
                            // NGUI color markup in the form "[rrggbb]...[-]" colors just this name
                            // inside the label's text.
                            card_name = "[00ff00]" + card_name + "[-]";
                        }
                        else if (card_color == 2)
                        {
                            card_name = "[ff0000]" + card_name + "[-]";
                        }
                        // cp.Cost indexes the 11 columns directly, so listed cards must cost from
                        // 0 to 10.
                        list_strs[cp.Cost] += card_name + "x" + card_sum + "\n";
                    }

                }
            }


            for (int i = 0; i < 11; i++)
            {
                card_list_labels[i].text = list_strs[i];
            }
        }

        /// <summary>
        /// This records an offered card id at index 0 to 3. Scores and the list are refreshed only
        /// when index 3 arrives, so callers must report that slot last for each round. Slot 3 feeds
        /// the inner-right label and slot 2 the outer-right one.
        /// </summary>
        public void UpdateTwoPickScore(int index, int card_id)
        {
            card_ids[index] = card_id;
                       
            if (index == 3)
            {
                SenResMgr res = SenResMgr.GetInstance();
                int left1 = res.GetCard2PScore(card_ids[0]);
                int left2 = res.GetCard2PScore(card_ids[1]);
                int right1 = res.GetCard2PScore(card_ids[3]);
                int right2 = res.GetCard2PScore(card_ids[2]);
                DrawTwoPickScore(left1, left2, right1, right2);
                UpdateCardList();
            }
            
            


        }
    }



    public partial class SenUIUtil
    {

        /// <summary>
        /// UI helpers are shared through this single lazily created instance.
        /// </summary>
        private static SenUIUtil instance;

        //UI动态部分
        public UIAtlas common_atlas;

        /// <summary>
        /// This maps each setting tag to its dropdown panel, so opening one dropdown can hide all
        /// the others. Rebuilding a dropdown with the same tag replaces its entry.
        /// </summary>
        private Dictionary<string, GameObject> listbox_bg_dic;


        private SenUIUtil() {
            listbox_bg_dic = new Dictionary<string, GameObject>();
        }
        public static SenUIUtil GetInstance() {
            if (instance == null)
            {
                instance = new SenUIUtil();
            }
            return instance;
        }

        /// <summary>
        /// This sets the text of the child named "SenButtonTextLabel" and does nothing if there is
        /// no such child. A text_size of 0 or less keeps the current font size.
        /// </summary>
        public void UpdateButtonText(GameObject btn, string text, int text_size = 0)
        {
            Transform btn_text_label = btn.transform.Find("SenButtonTextLabel");
            if (btn_text_label != null)
            {
                btn_text_label.GetComponent<UILabel>().text = text;
                if (text_size > 0)
                {
                    btn_text_label.GetComponent<UILabel>().fontSize = text_size;
                }
            }
        }

        /// <summary>
        /// This builds a titled dropdown bound to the int field of SenCfg named setting_tag. The
        /// field must exist and hold an int, and choices must not be empty. A button showing the
        /// current choice opens a hidden panel with one button per choice. Picking a choice writes
        /// its index into the field and closes the panel. common_atlas must be set first.
        /// </summary>
        public void AddListBox(UIWidget root, float x, float y, int size, string title, string[] choices, string setting_tag)
        {
            UILabel label_title = NGUITools.AddChild<UILabel>(root.gameObject);
            label_title.pivot = UIWidget.Pivot.Left;
            label_title.color = Color.white;
            label_title.width = 2000;
            label_title.text = title;
            // The title font is 62.5% of size, so a size of 40 gives a font size of 25.
            label_title.fontSize = (int)(size * 0.625);
            label_title.transform.localPosition = new Vector3(x, y, 0f);
            label_title.depth = root.depth + 1;

            // The dropdown is placed one size unit right of the title for each character of the
            // title.
            float x2 = x + title.Length * size;


            SenCfg cfg = SenCfgMgr.GetInstance().getCfg();
            int selected_index = (int)cfg.GetType().GetField(setting_tag).GetValue(cfg);
            // Only values above the last index are clamped down to it.
            if (selected_index > choices.Length - 1)
            {
                selected_index = choices.Length - 1;
            }

            int max_text_length = choices[0].Length; 
            foreach (string choice_str in choices)
            {
                if (choice_str.Length > max_text_length)
                {
                    max_text_length = choice_str.Length;
                }
            }
            // The width is the longest choice length times (int)(size*0.8). For example, with size
            // 40 and choices "On" and "Off", this gives 3*32 = 96.
            max_text_length *= (int)(size * 0.8);

            

            UISprite list_bg_sprite = NGUITools.AddChild<UISprite>(root.gameObject);
            list_bg_sprite.atlas = common_atlas;
            list_bg_sprite.spriteName = "frame_02";
            list_bg_sprite.width = max_text_length;
            list_bg_sprite.height = size * choices.Length;
            list_bg_sprite.pivot = UIWidget.Pivot.Center;
            // The panel is centered under the selected button: its center is half its height plus
            // 15 units below y. Depth +10 draws it over nearby widgets.
            list_bg_sprite.gameObject.transform.localPosition = new Vector3(x2, y- (int)(list_bg_sprite.height * 0.5) - 15, 0f);
            list_bg_sprite.depth = root.depth + 10;

            if (listbox_bg_dic.ContainsKey(setting_tag))
            {
                listbox_bg_dic[setting_tag] = list_bg_sprite.gameObject;
            }
            else
            {
                listbox_bg_dic.Add(setting_tag, list_bg_sprite.gameObject);
            }
            // The button showing the current choice is made 8% larger than the choice buttons in
            // both directions.
            GameObject selected_obj = CreateButton(root, x2, y, (int)(max_text_length * 1.08), (int)(size * 1.08), null, choices[selected_index],1);

            GameObject[] choice_objs = new GameObject[choices.Length];
            for (int i = 0; i < choices.Length; i++)
            {
                // The rows are stacked from the top of the panel. For example, with 3 choices and
                // a size of 40 the height is 120, so rows sit at y 40, 0 and -40.
                choice_objs[i] = CreateButton(list_bg_sprite, 0, (list_bg_sprite.height - size) / 2 - (i * size), max_text_length, size, null, choices[i],1);
                EventDelegate.Add(choice_objs[i].GetComponent<UIButton>().onClick, new EventDelegate.Callback(delegate {
                    GameMgr.GetIns().GetSoundMgr().PlaySe(Se.TYPE.MENU_OK);
                    // The clicked row is found by comparing UIButton.current with each button,
                    // instead of capturing i. Every closure made in the for loop shares the same
                    // i, which would equal choices.Length by the time of any click.
                    for (int j = 0; j < choices.Length; j++)
                    {
                        if (UIButton.current == choice_objs[j].GetComponent<UIButton>())
                        {
                            UpdateButtonText(selected_obj, choices[j]);
                            // This assigns the boxed index through reflection, so the field must
                            // be an int. The captured cfg is the object returned when the dropdown
                            // was built.
                            cfg.GetType().GetField(setting_tag).SetValue(cfg, j);
                        }
                    }
                    list_bg_sprite.gameObject.SetActive(false);
                }));
            }
            list_bg_sprite.gameObject.SetActive(false);
            EventDelegate.Add(selected_obj.GetComponent<UIButton>().onClick, new EventDelegate.Callback(delegate {
                GameMgr.GetIns().GetSoundMgr().PlaySe(Se.TYPE.MENU_OK);
                // This hides every other registered dropdown panel, so at most one stays open. It
                // then toggles this panel based on whether it is currently visible.
                foreach (string key in listbox_bg_dic.Keys)
                {
                    if (listbox_bg_dic[key] != list_bg_sprite.gameObject)
                    {
                        listbox_bg_dic[key].SetActive(false);

                    }
                }
                list_bg_sprite.gameObject.SetActive(!list_bg_sprite.gameObject.activeInHierarchy);
            }));

        }


    }

    /// <summary>
    /// This wraps a plain string in a TextAsset type. Only ToString is overridden, and it returns
    /// the string passed to the constructor, or null if that was null.
    /// </summary>
    public class MyTextAss : TextAsset
    {
        string mytext = null;

        public MyTextAss(string str)
        {
            mytext = str;
        }

        public override string ToString()
        {
            return mytext;
        }
    }


}
