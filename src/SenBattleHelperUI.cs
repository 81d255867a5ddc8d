/*
 * Keeps one shared state object for the helper panel and turns deck lists and battle events into
 * per-card labels, textures and text. The Init methods build one slot per distinct card name,
 * holding a normalised id, the name and the cost. The deck-update methods append names that turn
 * up later. The UI methods count each name in the live deck list, write its count and draw
 * percentage, and reorder the slots by cost. Enemy plays, reveals and class counters feed their
 * own dictionaries. Every change ends in UpdateDeckData, which redraws only the active tab, and
 * ClearBattleData resets per-battle state.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Wizard;

namespace MeldeRia
{
    public partial class SenBattleHelperUI
    {
        /// <summary>
        /// Every per-slot array is sized from this value when the single instance is built, and
        /// every slot loop is bounded by it. It must therefore keep its value once GetInstance has
        /// first run.
        /// </summary>
        public static int MAX_DECK_SUM = 40;
        /// <summary>
        /// Private, so the only instance comes from GetInstance. The UITexture slot arrays hold
        /// nulls here; InitMyDeck, InitEnemyDeck and the Add methods check for null slots before
        /// using them.
        /// </summary>
        private SenBattleHelperUI()
        {
            my_deck_type_dic = new Dictionary<string, int>();
            enemy_deck_type_dic = new Dictionary<string, int>();
            my_deck_unshown_set = new HashSet<int>();
            enemy_deck_unshown_set = new HashSet<int>();
            my_deck_card_cost_arr = new int[MAX_DECK_SUM];
            enemy_deck_card_cost_arr = new int[MAX_DECK_SUM];
            enemy_hand_unshown_set = new HashSet<int>();
            enemy_play_card_dic = new Dictionary<string, int>();
            enemy_hand_card_dic = new Dictionary<string, int>();
            enemy_deck_card_dic = new Dictionary<int, int>();
            card_head_texture_dic = new Dictionary<string, Texture>();
            my_deck_textures = new UITexture[MAX_DECK_SUM];
            my_deck_card_name_arr = new string[MAX_DECK_SUM];
            my_deck_card_type_arr = new int[MAX_DECK_SUM];
            enemy_deck_textures = new UITexture[MAX_DECK_SUM];
            enemy_deck_card_name_arr = new string[MAX_DECK_SUM];
            enemy_deck_card_type_arr = new int[MAX_DECK_SUM];
            enemy_play_textures = new UITexture[MAX_DECK_SUM];
            enemy_play_card_name_arr = new string[MAX_DECK_SUM];
            enemy_play_card_type_arr = new int[MAX_DECK_SUM];
            enemy_hand_textures = new UITexture[MAX_DECK_SUM];
            enemy_hand_card_name_arr = new string[MAX_DECK_SUM];
            enemy_hand_card_type_arr = new int[MAX_DECK_SUM];
        }

        /// <summary>
        /// Creates the instance on the first call and returns that same object afterwards, so all
        /// battle events and redraws share one set of slot arrays and counters.
        /// </summary>
        public static SenBattleHelperUI GetInstance()
        {
            if (instance == null)
            {
                instance = new SenBattleHelperUI();
            }
            return instance;
        }

        public void SetRootWidget(UIWidget root)
        {
            root_widget = root;
        }

        /// <summary>
        /// Callback step of the player-deck texture chain. It moves the shared cursor
        /// my_deck_tx_load_sum past the slot just requested and requests the next one. Textures are
        /// therefore requested one at a time, in slot order, until my_deck_card_type_sum is
        /// reached.
        /// </summary>
        private void LoadNextTexture(Texture tx)
        {
            if (!string.IsNullOrEmpty(my_deck_card_name_arr[my_deck_tx_load_sum]) && !card_head_texture_dic.ContainsKey(my_deck_card_name_arr[my_deck_tx_load_sum]))
            {
                card_head_texture_dic.Add(my_deck_card_name_arr[my_deck_tx_load_sum], tx);
            }
            my_deck_tx_load_sum++;
            if (my_deck_tx_load_sum < my_deck_card_type_sum)
            {
                LoadCardHeaderTexture(my_deck_card_type_arr[my_deck_tx_load_sum], my_deck_textures[my_deck_tx_load_sum]);
            }
        }

        /// <summary>
        /// Same chain step for the enemy deck list, driven by enemy_deck_tx_load_sum and stopping
        /// at enemy_deck_card_type_sum.
        /// </summary>
        private void LoadEnemyNextTexture(Texture tx)
        {
            if (!string.IsNullOrEmpty(enemy_deck_card_name_arr[enemy_deck_tx_load_sum]) && !card_head_texture_dic.ContainsKey(enemy_deck_card_name_arr[enemy_deck_tx_load_sum]))
            {
                card_head_texture_dic.Add(enemy_deck_card_name_arr[enemy_deck_tx_load_sum], tx);
            }
            enemy_deck_tx_load_sum++;
            if (enemy_deck_tx_load_sum < enemy_deck_card_type_sum)
            {
                LoadEnemyDeckCardHeaderTexture(enemy_deck_card_type_arr[enemy_deck_tx_load_sum], enemy_deck_textures[enemy_deck_tx_load_sum]);
            }
        }

        /// <summary>
        /// Requests the header texture for a slot, passing whether the card's Life is positive and
        /// LoadNextTexture as the continuation. If card_head_texture_dic already holds a texture
        /// for the slot's name, that texture is applied at once and the cursor moves on, with no
        /// request. The caller must first set my_deck_tx_load_sum to the index of tex, because the
        /// cache lookup reads the name at the cursor rather than deriving it from card_id.
        /// </summary>
        private void LoadCardHeaderTexture(int card_id, UITexture tex)
        {
            if (!string.IsNullOrEmpty(my_deck_card_name_arr[my_deck_tx_load_sum]) && card_head_texture_dic.ContainsKey(my_deck_card_name_arr[my_deck_tx_load_sum]))
            {
                tex.mainTexture = card_head_texture_dic[my_deck_card_name_arr[my_deck_tx_load_sum]];

                my_deck_tx_load_sum++;
                if (my_deck_tx_load_sum < my_deck_card_type_sum)
                {
                    LoadCardHeaderTexture(my_deck_card_type_arr[my_deck_tx_load_sum], my_deck_textures[my_deck_tx_load_sum]);
                }
                return;
            }
            DetailPanelControl.LoadCardHeaderTexture(card_id, Wizard.CardMaster.GetInstance().GetCardParameterFromId(card_id).Life > 0, tex, false, false, LoadNextTexture);
        }

        /// <summary>
        /// Enemy-deck counterpart. It reads names at enemy_deck_tx_load_sum and continues through
        /// LoadEnemyNextTexture, so that cursor must point at the slot of tex before the call.
        /// </summary>
        private void LoadEnemyDeckCardHeaderTexture(int card_id, UITexture tex)
        {
            if (!string.IsNullOrEmpty(enemy_deck_card_name_arr[enemy_deck_tx_load_sum]) && card_head_texture_dic.ContainsKey(enemy_deck_card_name_arr[enemy_deck_tx_load_sum]))
            {
                tex.mainTexture = card_head_texture_dic[enemy_deck_card_name_arr[enemy_deck_tx_load_sum]];

                enemy_deck_tx_load_sum++;
                if (enemy_deck_tx_load_sum < enemy_deck_card_type_sum)
                {
                    LoadEnemyDeckCardHeaderTexture(enemy_deck_card_type_arr[enemy_deck_tx_load_sum], enemy_deck_textures[enemy_deck_tx_load_sum]);
                }
                return;
            }
            DetailPanelControl.LoadCardHeaderTexture(card_id, Wizard.CardMaster.GetInstance().GetCardParameterFromId(card_id).Life > 0, tex, false, false, LoadEnemyNextTexture);
        }

        /// <summary>
        /// Used for single enemy play and hand slots, which have no chain. A cached texture for the
        /// name is shown straight away, and the request carries no callback, so no cursor moves
        /// afterwards.
        /// </summary>
        private void LoadEnemyCardHeaderTexture(int card_id, string card_name, UITexture tex)
        {
            if (card_head_texture_dic.ContainsKey(card_name))
            {
                tex.mainTexture = card_head_texture_dic[card_name];
            }
            DetailPanelControl.LoadCardHeaderTexture(card_id, Wizard.CardMaster.GetInstance().GetCardParameterFromId(card_id).Life > 0, tex, false, false, null);
        }

        /// <summary>
        /// Turns a card name into a fixed four-character label. Example:
        /// "[rub&lt;x&gt;]AB[/rub]・CDEFG" loses its ruby tags, keeps "CDEFG" after the dot, and is
        /// cut to "CDEF".
        /// </summary>
        private string DoWithCardName(string t_name)
        {
            // The match is non-greedy, so two tags on one name are removed separately instead of
            // swallowing the text between them.
            t_name = Regex.Replace(t_name, @"\[rub\<.*?\>\]", "");
            t_name = Regex.Replace(t_name, @"\[\/rub\]", "");
            // Either four-character prefix is dropped before the dot and length rules run.
            if (t_name.StartsWith("玛纳里亚") || t_name.StartsWith("瑪納裏亞"))
            {
                t_name = t_name.Substring(4);
            }
            // Only a dot after the first character splits the name; a leading dot, or no dot,
            // leaves the name whole.
            if (t_name.IndexOf("・") > 0)
            {
                t_name = t_name.Substring(t_name.IndexOf("・") + 1);
            }
            // Names of four characters or fewer take the else branch. Four spaces are appended for
            // each missing character, so a two-character name gains eight spaces.
            if (t_name.Length > 4)
            {
                t_name = t_name.Substring(0, 4);
            }
            else
            {
                int name_len = t_name.Length;
                for (int i = 0; i < 4 - name_len; i++)
                {
                    t_name += "    ";
                }
            }
            return t_name;
        }

        /// <summary>
        /// Shows or hides the first my_deck_card_type_sum slots and always hides the rest. Child 1
        /// of a slot is active exactly when its index is in my_deck_unshown_set, which
        /// UpdateMyDeckUI fills with the slots whose live count is zero.
        /// </summary>
        private void ShowMyDeckTX(bool show)
        {
            for (int i = 0; i < MAX_DECK_SUM; i++)
            {
                if (i < my_deck_card_type_sum)
                {
                    my_deck_textures[i].gameObject.SetActive(show);
                    if (my_deck_unshown_set.Contains(i))
                    {
                        my_deck_textures[i].transform.GetChild(1).gameObject.SetActive(true);
                    } else
                    {
                        my_deck_textures[i].transform.GetChild(1).gameObject.SetActive(false);
                    }
                }
                else
                {
                    my_deck_textures[i].gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Same rule for the enemy deck list, using enemy_deck_unshown_set.
        /// </summary>
        private void ShowEnemyDeckTX(bool show)
        {
            for (int i = 0; i < MAX_DECK_SUM; i++)
            {
                if (i < enemy_deck_card_type_sum)
                {
                    enemy_deck_textures[i].gameObject.SetActive(show);
                    if (enemy_deck_unshown_set.Contains(i))
                    {
                        enemy_deck_textures[i].transform.GetChild(1).gameObject.SetActive(true);
                    }
                    else
                    {
                        enemy_deck_textures[i].transform.GetChild(1).gameObject.SetActive(false);
                    }
                }
                else
                {
                    enemy_deck_textures[i].gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Play slots follow show directly. Hand slots listed in enemy_hand_unshown_set stay hidden
        /// even when show is true, so a card whose hand count fell to zero does not reappear when
        /// the tab is switched.
        /// </summary>
        private void ShowEnemyTX(bool show)
        {
            for (int i = 0; i < MAX_DECK_SUM; i++)
            {
                if (i < enemy_play_card_type_sum)
                {
                    enemy_play_textures[i].gameObject.SetActive(show);
                }
                else
                {
                    enemy_play_textures[i].gameObject.SetActive(false);
                }

                if (i < enemy_hand_card_type_sum)
                {
                    if (enemy_hand_unshown_set.Contains(i))
                    {
                        enemy_hand_textures[i].gameObject.SetActive(false);
                    }
                    else
                    {
                        enemy_hand_textures[i].gameObject.SetActive(show);
                    }
                }
                else
                {
                    enemy_hand_textures[i].gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Redraws only the active tab. Tab 0 refreshes both deck lists and shows the one chosen by
        /// show_my_or_enemy_deck, tab 1 refreshes enemy play and hand entries, and tab 2 shows
        /// enemy_class_string. Nothing after DrawHelperFrame runs until battle_player and
        /// player_deck_label are set, and any other tab index leaves the widgets untouched.
        /// </summary>
        private void UpdateDeckData()
        {
            DrawHelperFrame();

            if (battle_player != null && player_deck_label != null)
            {
                if (current_tab_index == 0)
                {
                    player_deck_label.text = my_deck_string;
                    UpdateMyDeckUI();
                    UpdateEnemyDeckUI();
                    // These Show calls must follow the UI updates, because the unshown sets they
                    // read are recomputed there.
                    ShowMyDeckTX(show_my_or_enemy_deck == 0);
                    ShowEnemyDeckTX(show_my_or_enemy_deck == 1);
                    ShowEnemyTX(false);
                }
                else if (current_tab_index == 1)
                {
                    player_deck_label.text = "";
                    UpdateEnemyUI();
                    ShowMyDeckTX(false);
                    ShowEnemyDeckTX(false);
                    ShowEnemyTX(true);
                }
                else if (current_tab_index == 2)
                {
                    player_deck_label.text = enemy_class_string;
                    ShowMyDeckTX(false);
                    ShowEnemyDeckTX(false);
                    ShowEnemyTX(false);
                }
            }
        }

        /// <summary>
        /// Builds one slot per distinct card name in deck_list, in first-seen order. Each slot's
        /// id, name and cost later drive its label, its texture and the cost sort. Nulling each
        /// slot's texture makes UpdateMyDeckUI restart the texture chain from slot 0, and slot
        /// positions are reset to the grid.
        /// </summary>
        public void InitMyDeck(IList<int> deck_list)
        {
            for (int i = 0; i < MAX_DECK_SUM; i++)
            {
                if (my_deck_textures[i] != null)
                {
                    my_deck_textures[i].mainTexture = null;
                    // Two-column grid: even slots sit at x = -68 and odd slots at x = 67, with
                    // rows 23 units apart starting from y = 170. For example, slot 5 lands at (67,
                    // 124).
                    my_deck_textures[i].transform.localPosition = new Vector3(-68f + i % 2 * 135, 170f - 23 * (i / 2), 0f);
                }
                if (enemy_play_textures[i] != null)
                {
                    enemy_play_textures[i].mainTexture = null;
                }
                if (enemy_hand_textures[i] != null)
                {
                    enemy_hand_textures[i].mainTexture = null;
                }
            }

            // The enemy play and hand slot counters are reset here, while the name-count
            // dictionaries they pair with are emptied in ClearBattleData.
            my_deck_card_type_sum = 0;
            enemy_play_card_type_sum = 0;
            enemy_hand_card_type_sum = 0;
            my_deck_type_dic.Clear();
            my_deck_string = "";
            foreach (int card_id in deck_list)
            {
                string card_name = Wizard.CardMaster.GetInstance().GetCardParameterFromId(card_id).CardName;
                if (my_deck_type_dic.ContainsKey(card_name))
                {
                    my_deck_type_dic[card_name]++;
                    // Once this id has more than four copies, the build stops. The slots stay as
                    // filled so far, and my_deck_string becomes the battle_helper_text_4 text,
                    // which UpdateMyDeck checks before doing anything.
                    if (card_id == 100011010 && my_deck_type_dic[card_name] > 4)
                    {
                        my_deck_string = SenResMgr.GetInstance().GetJsonString("battle_helper_text_4");
                        return;
                    }
                }
                else
                {
                    my_deck_type_dic.Add(card_name, 1);
                    // Odd ids are stored as the even id below them, so 101 becomes 100. Copies
                    // that share a name share one slot, so only the first copy's id is kept for
                    // the texture, the short name and the cost.
                    my_deck_card_type_arr[my_deck_card_type_sum] = (card_id % 2 == 1) ? card_id - 1 : card_id;
                    my_deck_card_name_arr[my_deck_card_type_sum] = card_name;
                    // Cost is looked up with the normalised id and later sets the slot's place in
                    // the cost sort.
                    my_deck_card_cost_arr[my_deck_card_type_sum] = Wizard.CardMaster.GetInstance().GetCardParameterFromId(my_deck_card_type_arr[my_deck_card_type_sum]).Cost;
                    my_deck_card_type_sum++;
                }
            }
        }

        /// <summary>
        /// Enemy counterpart of InitMyDeck, with no copy-limit check and no summary string.
        /// </summary>
        public void InitEnemyDeck(IList<int> deck_list)
        {
            for (int i = 0; i < MAX_DECK_SUM; i++)
            {
                if (enemy_deck_textures[i] != null)
                {
                    enemy_deck_textures[i].mainTexture = null;
                    enemy_deck_textures[i].transform.localPosition = new Vector3(-68f + i % 2 * 135, 170f - 23 * (i / 2), 0f);
                }
                if (enemy_play_textures[i] != null)
                {
                    enemy_play_textures[i].mainTexture = null;
                }
                if (enemy_hand_textures[i] != null)
                {
                    enemy_hand_textures[i].mainTexture = null;
                }
            }

            enemy_deck_card_type_sum = 0;
            enemy_play_card_type_sum = 0;
            enemy_hand_card_type_sum = 0;
            enemy_deck_type_dic.Clear();
            foreach (int card_id in deck_list)
            {
                string card_name = Wizard.CardMaster.GetInstance().GetCardParameterFromId(card_id).CardName;
                if (enemy_deck_type_dic.ContainsKey(card_name))
                {
                    enemy_deck_type_dic[card_name]++;
                }
                else
                {
                    enemy_deck_type_dic.Add(card_name, 1);
                    enemy_deck_card_type_arr[enemy_deck_card_type_sum] = (card_id % 2 == 1) ? card_id - 1 : card_id;
                    enemy_deck_card_name_arr[enemy_deck_card_type_sum] = card_name;
                    enemy_deck_card_cost_arr[enemy_deck_card_type_sum] = Wizard.CardMaster.GetInstance().GetCardParameterFromId(enemy_deck_card_type_arr[enemy_deck_card_type_sum]).Cost;
                    enemy_deck_card_type_sum++;
                }
            }
        }

        /// <summary>
        /// Restarts the texture chain at slot 0 when slot 0 has no texture. For every slot it then
        /// counts copies of the slot's name still in battle_player.DeckCardList, writes the count,
        /// draw percentage and short name into child 0's label, records zero-count slots, and moves
        /// the slots into cost order. battle_player and slot 0 must exist before the call.
        /// </summary>
        public void UpdateMyDeckUI()
        {
            if (my_deck_textures[0].mainTexture == null)
            {
                my_deck_tx_load_sum = 0;
                LoadCardHeaderTexture(my_deck_card_type_arr[0], my_deck_textures[0]);
            }

            Dictionary<int, int> obj_dic = new Dictionary<int, int>();
            for (int i = 0; i < MAX_DECK_SUM; i++)
            {
                if (i < my_deck_card_type_sum)
                {
                    string name = my_deck_card_name_arr[i];
                    string show_name = name;

                    // With battleHelperShort set to 1, a stored short name replaces the full name
                    // when one exists. Either way, DoWithCardName then trims the result.
                    if (SenCfgMgr.GetInstance().getCfg().battleHelperShort == 1)
                    {
                        show_name = SenResMgr.GetInstance().GetCardShortName(my_deck_card_type_arr[i]);
                        if (show_name == null)
                        {
                            show_name = name;
                        }
                    }
                    show_name = DoWithCardName(show_name);
                    int own_sum = 0;
                    // Matching by name rather than by id lets copies with different ids, such as
                    // an odd id and its even partner, count toward the same slot.
                    foreach (BattleCardBase card in battle_player.DeckCardList)
                    {
                        if (Wizard.CardMaster.GetInstance().GetCardParameterFromId(card.CardId).CardName == my_deck_card_name_arr[i])
                        {
                            own_sum++;
                        }
                    }

                    UILabel card_lab = my_deck_textures[i].transform.GetChild(0).GetComponent<UILabel>();
                    string[] num_colors = { "[ffffff]", "[ff0000]", "[ffff00]", "[00ff00]" };
                    // Count colour: 0 is white, 1 red, 2 yellow, and 3 or more green.
                    int use_color_index = (own_sum > 3) ? 3 : own_sum;
                    int total_sum = battle_player.DeckCardList.Count;
                    int percent = 0;
                    if (total_sum > 0)
                    {
                        // The percentage is truncated. For example, 2 copies in a 30-card deck
                        // give 6.66, shown as 6. An empty deck leaves the value at 0 and avoids
                        // dividing by zero.
                        percent = (int)(((float)own_sum / total_sum) * 100);
                    }
                    string[] percent_colors = { "[f08080]", "[ffffff]", "[fff68f]", "[87cefa]", "[00ff00]", "[ffff00]" };
                    // Each 5 points moves one colour along, and 30 or more uses the last colour.
                    // So 6 gives index 1, 14 gives 2, and 40 gives 5.
                    int use_percent_color_index = (percent / 5);
                    use_percent_color_index = (use_percent_color_index > 5) ? 5 : use_percent_color_index;
                    // The label holds two bracketed NGUI-coloured fields followed by the name, for
                    // example [2][6%] and then four name characters.
                    card_lab.text = "[" + num_colors[use_color_index] + own_sum + "[-]][" + percent_colors[use_percent_color_index] + percent + "%[-]]" + show_name;

                    if (own_sum < 1)
                    {
                        if (!my_deck_unshown_set.Contains(i))
                        {
                            my_deck_unshown_set.Add(i);
                        }
                    }
                    else
                    {
                        if (my_deck_unshown_set.Contains(i))
                        {
                            my_deck_unshown_set.Remove(i);
                        }
                    }
                    obj_dic.Add(i, my_deck_card_cost_arr[i]);
                }
            }
            // Sorts slots by ascending cost. LINQ orderby is stable, so equal costs keep slot
            // order; slot costs 3, 1, 3 place slot 1 first, then slots 0 and 2. Only positions
            // change, not slot indices, so the arrays and the unshown set stay aligned.
            IOrderedEnumerable<KeyValuePair<int, int>> sorted_obj_dic = from objDic in obj_dic orderby objDic.Value ascending select objDic;
            int count = 0;
            foreach (KeyValuePair<int, int> kvp in sorted_obj_dic)
            {
                if (kvp.Key < MAX_DECK_SUM)
                {
                    // The running count, not the slot index, picks the grid cell, so the cheapest
                    // card takes the top-left cell.
                    my_deck_textures[kvp.Key].transform.localPosition = new Vector3(-68f + (count % 2) * 135, 170f - 23 * (count / 2), 0f);
                    count = count + 1;
                }
            }
        }

        /// <summary>
        /// Same as UpdateMyDeckUI, but over battle_enemy.DeckCardList and the enemy slot arrays.
        /// </summary>
        public void UpdateEnemyDeckUI()
        {
            if (enemy_deck_textures[0].mainTexture == null)
            {
                enemy_deck_tx_load_sum = 0;
                LoadEnemyDeckCardHeaderTexture(enemy_deck_card_type_arr[0], enemy_deck_textures[0]);
            }

            Dictionary<int, int> obj_dic = new Dictionary<int, int>();
            for (int i = 0; i < MAX_DECK_SUM; i++)
            {
                if (i < enemy_deck_card_type_sum)
                {
                    string name = enemy_deck_card_name_arr[i];
                    string show_name = name;

                    if (SenCfgMgr.GetInstance().getCfg().battleHelperShort == 1)
                    {
                        show_name = SenResMgr.GetInstance().GetCardShortName(enemy_deck_card_type_arr[i]);
                        if (show_name == null)
                        {
                            show_name = name;
                        }
                    }
                    show_name = DoWithCardName(show_name);
                    int own_sum = 0;
                    foreach (BattleCardBase card in battle_enemy.DeckCardList)
                    {
                        if (Wizard.CardMaster.GetInstance().GetCardParameterFromId(card.CardId).CardName == enemy_deck_card_name_arr[i])
                        {
                            own_sum++;
                        }
                    }

                    UILabel card_lab = enemy_deck_textures[i].transform.GetChild(0).GetComponent<UILabel>();
                    string[] num_colors = { "[ffffff]", "[ff0000]", "[ffff00]", "[00ff00]" };
                    int use_color_index = (own_sum > 3) ? 3 : own_sum;
                    int total_sum = battle_enemy.DeckCardList.Count;
                    int percent = 0;
                    if (total_sum > 0)
                    {
                        percent = (int)(((float)own_sum / total_sum) * 100);
                    }
                    string[] percent_colors = { "[f08080]", "[ffffff]", "[fff68f]", "[87cefa]", "[00ff00]", "[ffff00]" };
                    int use_percent_color_index = (percent / 5);
                    use_percent_color_index = (use_percent_color_index > 5) ? 5 : use_percent_color_index;
                    card_lab.text = "[" + num_colors[use_color_index] + own_sum + "[-]][" + percent_colors[use_percent_color_index] + percent + "%[-]]" + show_name;

                    if (own_sum < 1)
                    {
                        if (!enemy_deck_unshown_set.Contains(i))
                        {
                            enemy_deck_unshown_set.Add(i);
                        }
                    }
                    else
                    {
                        if (enemy_deck_unshown_set.Contains(i))
                        {
                            enemy_deck_unshown_set.Remove(i);
                        }
                    }
                    obj_dic.Add(i, enemy_deck_card_cost_arr[i]);
                }
            }
            IOrderedEnumerable<KeyValuePair<int, int>> sorted_obj_dic = from objDic in obj_dic orderby objDic.Value ascending select objDic;
            int count = 0;
            foreach (KeyValuePair<int, int> kvp in sorted_obj_dic)
            {
                if (kvp.Key < MAX_DECK_SUM)
                {
                    enemy_deck_textures[kvp.Key].transform.localPosition = new Vector3(-68f + (count % 2) * 135, 170f - 23 * (count / 2), 0f);
                    count = count + 1;
                }
            }
        }

        /// <summary>
        /// Writes each enemy play and hand slot's label as its count in brackets plus the trimmed
        /// name. Counts come from enemy_play_card_dic and enemy_hand_card_dic, which the Add
        /// methods fill by name in the same step that creates the slot.
        /// </summary>
        public void UpdateEnemyUI()
        {
            for (int i = 0; i < MAX_DECK_SUM; i++)
            {
                if (i < enemy_play_card_type_sum)
                {
                    string card_name = enemy_play_card_name_arr[i];
                    string show_name = card_name;
                    if (SenCfgMgr.GetInstance().getCfg().battleHelperShort == 1)
                    {
                        show_name = SenResMgr.GetInstance().GetCardShortName(enemy_play_card_type_arr[i]);
                        if (show_name == null)
                        {
                            show_name = card_name;
                        }
                    }
                    show_name = DoWithCardName(show_name);

                    int play_card_num = enemy_play_card_dic[card_name];
                    enemy_play_textures[i].transform.GetChild(0).GetComponent<UILabel>().text = "[" + play_card_num + "]" + show_name;
                }
                if (i < enemy_hand_card_type_sum)
                {
                    string card_name = enemy_hand_card_name_arr[i];
                    string show_name = card_name;
                    if (SenCfgMgr.GetInstance().getCfg().battleHelperShort == 1)
                    {
                        show_name = SenResMgr.GetInstance().GetCardShortName(enemy_hand_card_type_arr[i]);
                        if (show_name == null)
                        {
                            show_name = card_name;
                        }
                    }
                    show_name = DoWithCardName(show_name);

                    int hand_card_num = enemy_hand_card_dic[card_name];
                    enemy_hand_textures[i].transform.GetChild(0).GetComponent<UILabel>().text = "[" + hand_card_num + "]" + show_name;
                    // A hand count of zero hides the slot and records it in
                    // enemy_hand_unshown_set, so ShowEnemyTX keeps it hidden. A positive count
                    // removes the slot from the set and shows it.
                    if (hand_card_num < 1)
                    {
                        if (!enemy_hand_unshown_set.Contains(i))
                        {
                            enemy_hand_unshown_set.Add(i);
                        }
                        enemy_hand_textures[i].gameObject.SetActive(false);
                    } else
                    {
                        if (enemy_hand_unshown_set.Contains(i))
                        {
                            enemy_hand_unshown_set.Remove(i);
                        }
                        enemy_hand_textures[i].gameObject.SetActive(true);
                    }
                }
            }
        }

        /// <summary>
        /// Finds card names in the live deck that have no slot yet, appends slots for them, loads
        /// textures for just those slots, and redraws if the deck tab is active. It does nothing
        /// before battle_player is set or after InitMyDeck stopped on the copy limit.
        /// </summary>
        public void UpdateMyDeck()
        {
            if (battle_player == null || my_deck_string == SenResMgr.GetInstance().GetJsonString("battle_helper_text_4"))
            {
                return;
            }
            // UpdateMyDeckUI rebuilds this set the next time tab 0 is redrawn.
            my_deck_unshown_set.Clear();
            // From here on, the deck tab's label shows empty text.
            my_deck_string = "";
            // start_index marks the first new slot, so the texture chain resumes there instead of
            // reloading existing slots.
            int start_index = my_deck_card_type_sum;
            bool do_update = false;
            foreach (BattleCardBase card in battle_player.DeckCardList)
            {
                string card_name = Wizard.CardMaster.GetInstance().GetCardParameterFromId(card.CardId).CardName;
                bool is_contained = false;
                // my_deck_card_type_sum grows inside the outer loop, so a second copy of a new
                // name in the same pass finds the slot just added and is not appended twice.
                for (int i = 0; i < my_deck_card_type_sum; i++)
                {
                    if (i < MAX_DECK_SUM && card_name == my_deck_card_name_arr[i])
                    {
                        is_contained = true;
                        break;
                    }
                }
                if (!is_contained)
                {
                    do_update = true;
                    if (my_deck_card_type_sum < MAX_DECK_SUM)
                    {
                        my_deck_card_type_arr[my_deck_card_type_sum] = (card.CardId % 2 == 1) ? card.CardId - 1 : card.CardId;
                        my_deck_card_name_arr[my_deck_card_type_sum] = card_name;
                        // Adding 10 to the cost sorts cards found mid-battle after the initial
                        // cards of lower cost. For example, a new cost-2 card sorts as 12, behind
                        // a cost-9 original.
                        my_deck_card_cost_arr[my_deck_card_type_sum] = Wizard.CardMaster.GetInstance().GetCardParameterFromId(my_deck_card_type_arr[my_deck_card_type_sum]).Cost + 10;
                    }
                    my_deck_card_type_sum++;
                }
            }
            if (do_update)
            {
                // The cursor is set to the first new slot, and LoadNextTexture carries the chain
                // on from there to my_deck_card_type_sum.
                my_deck_tx_load_sum = start_index;
                if (my_deck_tx_load_sum < MAX_DECK_SUM)
                {
                    LoadCardHeaderTexture(my_deck_card_type_arr[my_deck_tx_load_sum], my_deck_textures[my_deck_tx_load_sum]);
                }
            }

            if (current_tab_index == 0)
            {
                UpdateDeckData();
            }
        }

        /// <summary>
        /// Enemy counterpart of UpdateMyDeck. It acts only in replay battles with battle_enemy set;
        /// otherwise the enemy list keeps the slots built by InitEnemyDeck.
        /// </summary>
        public void UpdateEnemyDeck()
        {
            if (battle_enemy == null || !GameMgr.GetIns().IsReplayBattle)
            {
                return;
            }
            enemy_deck_unshown_set.Clear();
            int start_index = enemy_deck_card_type_sum;
            bool do_update = false;
            foreach (BattleCardBase card in battle_enemy.DeckCardList)
            {
                string card_name = Wizard.CardMaster.GetInstance().GetCardParameterFromId(card.CardId).CardName;
                bool is_contained = false;
                for (int i = 0; i < enemy_deck_card_type_sum; i++)
                {
                    if (i < MAX_DECK_SUM && card_name == enemy_deck_card_name_arr[i])
                    {
                        is_contained = true;
                        break;
                    }
                }
                if (!is_contained)
                {
                    do_update = true;
                    if (enemy_deck_card_type_sum < MAX_DECK_SUM)
                    {
                        enemy_deck_card_type_arr[enemy_deck_card_type_sum] = (card.CardId % 2 == 1) ? card.CardId - 1 : card.CardId;
                        enemy_deck_card_name_arr[enemy_deck_card_type_sum] = card_name;
                        enemy_deck_card_cost_arr[enemy_deck_card_type_sum] = Wizard.CardMaster.GetInstance().GetCardParameterFromId(enemy_deck_card_type_arr[enemy_deck_card_type_sum]).Cost + 10;
                    }
                    enemy_deck_card_type_sum++;
                }
            }
            if (do_update)
            {
                enemy_deck_tx_load_sum = start_index;
                if (enemy_deck_tx_load_sum < MAX_DECK_SUM)
                {
                    LoadEnemyDeckCardHeaderTexture(enemy_deck_card_type_arr[enemy_deck_tx_load_sum], enemy_deck_textures[enemy_deck_tx_load_sum]);
                }
            }
            
            if (current_tab_index == 0)
            {
                UpdateDeckData();
            }
        }

        /// <summary>
        /// Counts an enemy play by card name. The first play of a name also takes the next play
        /// slot and requests its texture. Names past MAX_DECK_SUM distinct ones are still counted
        /// but get no slot. It returns before counting when the play slots are not set up.
        /// </summary>
        public void AddEnemyPlayCard(int card_id)
        {
            if (enemy_play_textures[0] == null)
            {
                return;
            }
            string card_name = Wizard.CardMaster.GetInstance().GetCardParameterFromId(card_id).CardName;
            if (enemy_play_card_dic.ContainsKey(card_name))
            {
                enemy_play_card_dic[card_name]++;
            }
            else
            {
                enemy_play_card_dic.Add(card_name, 1);

                if (enemy_play_card_type_sum < MAX_DECK_SUM)
                {
                    enemy_play_card_type_arr[enemy_play_card_type_sum] = (card_id % 2 == 1) ? card_id - 1 : card_id;
                    enemy_play_card_name_arr[enemy_play_card_type_sum] = card_name;
                    LoadEnemyCardHeaderTexture(enemy_play_card_type_arr[enemy_play_card_type_sum], card_name, enemy_play_textures[enemy_play_card_type_sum]);
                }
                enemy_play_card_type_sum++;
            }

            if (current_tab_index == 1)
            {
                UpdateDeckData();
            }
        }

        /// <summary>
        /// Counts a revealed enemy hand card the same way. Ids of zero or below are not counted,
        /// but they still trigger the tab-1 redraw.
        /// </summary>
        public void AddEnemyHandCard(int card_id)
        {
            if (enemy_hand_textures[0] == null)
            {
                return;
            }
            if (card_id > 0)
            {
                string card_name = Wizard.CardMaster.GetInstance().GetCardParameterFromId(card_id).CardName;
                if (enemy_hand_card_dic.ContainsKey(card_name))
                {
                    enemy_hand_card_dic[card_name]++;
                }
                else
                {
                    enemy_hand_card_dic.Add(card_name, 1);
                    if (enemy_hand_card_type_sum < MAX_DECK_SUM)
                    {
                        enemy_hand_card_type_arr[enemy_hand_card_type_sum] = (card_id % 2 == 1) ? card_id - 1 : card_id;
                        enemy_hand_card_name_arr[enemy_hand_card_type_sum] = card_name;
                        LoadEnemyCardHeaderTexture(enemy_hand_card_type_arr[enemy_hand_card_type_sum], card_name, enemy_hand_textures[enemy_hand_card_type_sum]);
                    }
                    enemy_hand_card_type_sum++;
                }
                // Emptying the set lets UpdateEnemyUI decide every hand slot's visibility afresh
                // from the current counts.
                enemy_hand_unshown_set.Clear();
            }

            if (current_tab_index == 1)
            {
                UpdateDeckData();
            }
        }

        /// <summary>
        /// Zeroes enemy hand counts without removing slots. Type 0 zeroes every entry, type 1
        /// zeroes only entries whose card has Life below 1, and any other value changes nothing.
        /// UpdateEnemyUI hides the zeroed slots when tab 1 is redrawn.
        /// </summary>
        public void ClearHandCard(int type)
        {
            for (int i = 0; i < enemy_hand_card_type_sum; i++)
            {
                if (type == 0)
                {
                    enemy_hand_card_dic[enemy_hand_card_name_arr[i]] = 0;
                }
                else if (type == 1)
                {
                    if (Wizard.CardMaster.GetInstance().GetCardParameterFromId(enemy_hand_card_type_arr[i]).Life < 1)
                    {
                        enemy_hand_card_dic[enemy_hand_card_name_arr[i]] = 0;
                    }
                }
            }

            if (current_tab_index == 1)
            {
                UpdateDeckData();
            }
        }

        /// <summary>
        /// Rebuilds enemy_class_string from the counters for the enemy's class id, then redraws if
        /// the class tab is active. Ids below 1 return early. Cases 1 and 2, and ids with no case,
        /// leave the previous string unchanged.
        /// </summary>
        public void UpdateEnemyClassData()
        {
            int enemy_class = GameMgr.GetIns().GetDataMgr().GetEnemyClassId();
            if (enemy_class < 1)
            {
                return;
            }

            SenResMgr res_mgr = SenResMgr.GetInstance();
            switch (enemy_class)
            {
                case 1:
                    break;
                case 2:
                    break;
                case 3:
                    enemy_class_string = "";
                    enemy_class_string += string.Format(res_mgr.GetJsonString("battle_helper_text_5"), witch_boost_count, witch_manaria_count);
                    break;
                case 4:
                    enemy_class_string = "";
                    enemy_class_string += string.Format(res_mgr.GetJsonString("battle_helper_text_23"), dragon_task_count);
                    break;
                case 6:
                    enemy_class_string = "";
                    enemy_class_string += string.Format(res_mgr.GetJsonString("battle_helper_text_24"), vampire_self_damage_count);
                    break;
                case 8:
                    enemy_class_string = "";
                    // Four fixed ids, each paired with a label text; one formatted line per id is
                    // appended in this order.
                    int[] spell_counts = new int[4] { 0, 0, 0, 0 };
                    int[] spell_ids = new int[4] { 900811010, 900811020, 900811030, 900811040 };
                    string[] spell_texts = new string[4] { res_mgr.GetJsonString("battle_helper_text_11"), res_mgr.GetJsonString("battle_helper_text_12"), res_mgr.GetJsonString("battle_helper_text_13"), res_mgr.GetJsonString("battle_helper_text_14") };
                    for (int i = 0; i < 4; i++)
                    {
                        string card_name = Wizard.CardMaster.GetInstance().GetCardParameterFromId(spell_ids[i]).CardName;
                        // Hand counts are keyed by name and deck counts by id, so the deck side
                        // adds both the listed id and the id one above it, matching the
                        // odd-and-even pairing used for slot ids. For example, 1 in hand plus 2
                        // under the id plus one gives 3.
                        if (enemy_hand_card_dic.ContainsKey(card_name))
                        {
                            spell_counts[i] += enemy_hand_card_dic[card_name];
                        }
                        if (enemy_deck_card_dic.ContainsKey(spell_ids[i]))
                        {
                            spell_counts[i] += enemy_deck_card_dic[spell_ids[i]];
                        }
                        if (enemy_deck_card_dic.ContainsKey(spell_ids[i] + 1))
                        {
                            spell_counts[i] += enemy_deck_card_dic[spell_ids[i] + 1];
                        }
                        enemy_class_string += string.Format(res_mgr.GetJsonString("battle_helper_text_15"), spell_counts[i], spell_texts[i]);
                    }
                    break;
            }

            if (current_tab_index == 2)
            {
                UpdateDeckData();
            }
        }

        /// <summary>
        /// Resets per-battle counters, the enemy play and hand slot counters, the tab, card-line
        /// timing and the deck-side choice. Deck slot arrays and counters are reset by InitMyDeck
        /// and InitEnemyDeck instead, and the texture cache is kept.
        /// </summary>
        public void ClearBattleData()
        {
            enemy_play_card_dic.Clear();
            enemy_hand_card_dic.Clear();
            enemy_play_card_type_sum = 0;
            enemy_hand_card_type_sum = 0;
            enemy_deck_card_dic.Clear();
            enemy_class_string = "";
            current_tab_index = 0;
            witch_boost_count = 0;
            witch_manaria_count = 0;
            dragon_task_count = 0;
            vampire_self_damage_count = 0;
            // With the start tick at 0, the next CheckCardWordsTick sees a large elapsed time and
            // hides the card-line label.
            last_card_words_tick = 0;
            current_card_words = null;
            current_card_words_wait_time = 0;
            show_my_or_enemy_deck = 0;
        }

        /// <summary>
        /// Shows the remaining thinking time as whole seconds, truncated so that 12.7 shows as 12,
        /// and hides the label at zero or below. The watch-out text is refreshed only when the
        /// label is not yet active in the hierarchy, so it is computed once per showing rather than
        /// on every call.
        /// </summary>
        public void UpdateThinkingTime(float t)
        {
            if (thinking_timer_label == null)
            {
                return;
            }
            if (t > 0f)
            {
                if (!thinking_timer_label.gameObject.activeInHierarchy)
                {
                    UpdateWatchOutText();
                }
                thinking_timer_label.text = string.Format(SenResMgr.GetInstance().GetJsonString("battle_helper_text_17"), (int)t);
                thinking_timer_label.gameObject.SetActive(true);
            }
            else
            {
                thinking_timer_label.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Stores the caller's tick, which CheckCardWordsTick reads as TimeSpan ticks of 100 ns,
        /// then updates the card-line label.
        /// </summary>
        public void TickUpdate(long tick)
        {
            current_tick = tick;
            CheckCardWordsTick();
        }

        /// <summary>
        /// Queues a line to appear after wait_time seconds, timed from the last tick given to
        /// TickUpdate. Null words or a missing label leave any current line in place.
        /// </summary>
        public void UpdateCardWords(string words, float wait_time)
        {
            if (words != null && card_words_label != null)
            {
                current_card_words = words;
                current_card_words_wait_time = wait_time;
                last_card_words_tick = current_tick;
            }
        }

        /// <summary>
        /// Elapsed seconds since UpdateCardWords decide the phase: up to wait_time nothing changes,
        /// then the line shows for 1.5 seconds, then it is cleared and hidden. With wait_time 2,
        /// nothing happens at 1 s, the line shows at 3 s, and it is hidden at 3.6 s.
        /// </summary>
        private void CheckCardWordsTick()
        {
            if (card_words_label != null)
            {
                TimeSpan ts = new TimeSpan(current_tick - last_card_words_tick);
                // Milliseconds divided by 1000 give seconds; for example, 25,000,000 ticks are
                // 2500 ms, or 2.5 s.
                float t = (float)ts.TotalMilliseconds / 1000;
                if (t > 1.5f + current_card_words_wait_time)
                {
                    card_words_label.text = "";
                    current_card_words = null;
                    card_words_label.gameObject.SetActive(false);
                }
                else if (t > current_card_words_wait_time)
                {
                    card_words_label.text = current_card_words;
                    card_words_label.gameObject.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Picks the watch-out text from the enemy class id, the enemy's PpTotal, whether the
        /// battle is a rank, room or colosseum match, and whether the current format is Unlimited.
        /// battle_enemy must be set before UpdateThinkingTime reaches this.
        /// </summary>
        private void UpdateWatchOutText()
        {
            DataMgr.BattleType battle_type = GameMgr.GetIns().GetDataMgr().m_BattleType;
            bool is_match_battle = battle_type == DataMgr.BattleType.RankBattle || battle_type == DataMgr.BattleType.RoomBattle || battle_type == DataMgr.BattleType.ColosseumBattle;
            watchout_label.text = SenResMgr.GetInstance().GetWatchOutText(GameMgr.GetIns().GetDataMgr().GetEnemyClassId(), battle_enemy.PpTotal, is_match_battle, Wizard.Data.CurrentFormat == Wizard.Format.Unlimited);
        }

        /// <summary>
        /// The DeckCardList of these players is the live source for every deck count and for the
        /// names added mid-battle.
        /// </summary>
        public BattlePlayer battle_player;
        public BattlePlayer battle_enemy;
        private static SenBattleHelperUI instance = null;
        /// <summary>
        /// Text for the tab-0 label; it also holds the battle_helper_text_4 text as the signal that
        /// stops UpdateMyDeck.
        /// </summary>
        private string my_deck_string = "";
        private UILabel player_deck_label;
        private UILabel thinking_timer_label;
        private UILabel card_words_label;
        private UILabel watchout_label;
        private UIWidget root_widget;

        /// <summary>
        /// In each slot, child 0 carries the UILabel and child 1 is the object switched on for deck
        /// slots whose count is zero.
        /// </summary>
        private UITexture[] my_deck_textures;
        private UITexture[] enemy_deck_textures;
        private UITexture[] enemy_play_textures;
        private UITexture[] enemy_hand_textures;

        /// <summary>
        /// Index of the slot whose texture request is in flight; it is read by
        /// LoadCardHeaderTexture and advanced by both the cache branch and LoadNextTexture.
        /// </summary>
        private int my_deck_tx_load_sum;
        /// <summary>
        /// Number of distinct-name slots. UpdateMyDeck can push it past MAX_DECK_SUM, so slot loops
        /// are bounded by both values.
        /// </summary>
        private int my_deck_card_type_sum;
        /// <summary>
        /// Normalised (even) card id per slot; the cost array beside it is the sort key, with 10
        /// added for names found mid-battle.
        /// </summary>
        private int[] my_deck_card_type_arr;
        private string[] my_deck_card_name_arr;
        private int[] my_deck_card_cost_arr;

        private int enemy_deck_tx_load_sum;
        private int enemy_deck_card_type_sum;
        private int[] enemy_deck_card_type_arr;
        private string[] enemy_deck_card_name_arr;
        private int[] enemy_deck_card_cost_arr;

        private int enemy_play_card_type_sum;
        private int[] enemy_play_card_type_arr;
        private string[] enemy_play_card_name_arr;
        private int enemy_hand_card_type_sum;
        private int[] enemy_hand_card_type_arr;
        private string[] enemy_hand_card_name_arr;

        /// <summary>
        /// Copies per name in the deck list given to InitMyDeck, used to decide whether a name
        /// needs a new slot.
        /// </summary>
        private Dictionary<string, int> my_deck_type_dic;
        private Dictionary<string, int> enemy_deck_type_dic;
        /// <summary>
        /// Slot indices whose count is zero; the deck sets switch on child 1, and the hand set
        /// keeps the slot hidden.
        /// </summary>
        private HashSet<int> my_deck_unshown_set;
        private HashSet<int> enemy_deck_unshown_set;
        private HashSet<int> enemy_hand_unshown_set;

        /// <summary>
        /// Enemy plays per card name, shown as the bracketed number on tab 1.
        /// </summary>
        private Dictionary<string, int> enemy_play_card_dic;
        /// <summary>
        /// Enemy hand count per card name; ClearHandCard zeroes entries, and the class 8 branch
        /// reads them.
        /// </summary>
        public Dictionary<string, int> enemy_hand_card_dic;
        /// <summary>
        /// Keyed by card id rather than name; here it is read only by the class 8 branch of
        /// UpdateEnemyClassData.
        /// </summary>
        public Dictionary<int, int> enemy_deck_card_dic;
        /// <summary>
        /// Header textures by card name, checked before any request; ClearBattleData keeps it.
        /// </summary>
        public Dictionary<string, Texture> card_head_texture_dic;
        /// <summary>
        /// 0 shows the deck lists, 1 the enemy play and hand cards, 2 the class text; each update
        /// method redraws only when its own tab is active.
        /// </summary>
        private int current_tab_index;

        /// <summary>
        /// Tick values in 100 ns units; the difference between the two drives the card-line timing.
        /// </summary>
        private long current_tick;
        private long last_card_words_tick;
        private string current_card_words;
        private float current_card_words_wait_time;
        /// <summary>
        /// 0 shows the player's deck list on tab 0, and 1 shows the enemy's.
        /// </summary>
        private int show_my_or_enemy_deck;
        private string enemy_class_string = "";

        public LitJson.JsonData current_replay_data;
        /// <summary>
        /// Class counters formatted by UpdateEnemyClassData and reset to 0 by ClearBattleData.
        /// </summary>
        public int witch_boost_count;
        public int dragon_task_count;
        public int vampire_self_damage_count;
        public int witch_manaria_count;
    }
}
