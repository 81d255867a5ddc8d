/*
 * The other part of SenBattleHelperUI: the helper panel on the player's status widget, with its
 * tab buttons, deck side button, labels and the card slots the rest of the class writes into.
 */
using UnityEngine;

namespace MeldeRia
{
    public partial class SenBattleHelperUI
    {
        /// <summary>
        /// Builds the panel once per root widget, found again by its child name, and does nothing
        /// before SetRootWidget. The timer label and its watch-out label are built only when
        /// showWatchOut is 1, so UpdateThinkingTime does nothing otherwise.
        /// </summary>
        private void DrawHelperFrame()
        {
            if (root_widget == null || root_widget.transform.Find("SenBattleHelperFrame") != null)
            {
                return;
            }
            SenResMgr res = SenResMgr.GetInstance();

            UISprite frame_sp = NGUITools.AddChild<UISprite>(root_widget.gameObject);
            frame_sp.name = "SenBattleHelperFrame";
            frame_sp.atlas = SenUIUtil.GetInstance().common_atlas;
            frame_sp.spriteName = "frame_02";
            frame_sp.width = 300;
            frame_sp.height = 600;
            frame_sp.transform.localPosition = new Vector3(0f, 300f, 0f);
            frame_sp.depth = root_widget.depth + 1;

            // Tab i shows what current_tab_index i draws: the decks, the opponent's cards, the
            // opponent's class counters.
            for (int i = 0; i < 3; i++)
            {
                int tab_index = i;
                GameObject tab_btn = SenUIUtil.GetInstance().CreateButton(frame_sp, -95 + 95 * i, 270, 90, 30, null, res.GetJsonString("battle_helper_text_" + (i + 1)), 1, 18);
                EventDelegate.Add(tab_btn.GetComponent<UIButton>().onClick, new EventDelegate.Callback(delegate {
                    GameMgr.GetIns().GetSoundMgr().PlaySe(Se.TYPE.GENERAL_CLICK);
                    current_tab_index = tab_index;
                    UpdateDeckData();
                }));
            }
            GameObject side_btn = SenUIUtil.GetInstance().CreateButton(frame_sp, 95, 235, 90, 30, null, res.GetJsonString("battle_helper_text_6"), 1, 18);
            EventDelegate.Add(side_btn.GetComponent<UIButton>().onClick, new EventDelegate.Callback(delegate {
                GameMgr.GetIns().GetSoundMgr().PlaySe(Se.TYPE.GENERAL_CLICK);
                show_my_or_enemy_deck = show_my_or_enemy_deck == 0 ? 1 : 0;
                UpdateDeckData();
            }));

            player_deck_label = NGUITools.AddChild<UILabel>(frame_sp.gameObject);
            player_deck_label.transform.localScale = new Vector3(1f, 1f, 1f);
            player_deck_label.pivot = UIWidget.Pivot.Left;
            player_deck_label.color = Color.white;
            player_deck_label.width = 280;
            player_deck_label.text = "";
            player_deck_label.fontSize = 18;
            player_deck_label.transform.localPosition = new Vector3(-140f, 200f, 0f);
            player_deck_label.depth = frame_sp.depth + 1;

            // Deck slots sit on the grid InitMyDeck uses; play slots fill the left column of tab 1
            // and hand slots the right one.
            for (int i = 0; i < MAX_DECK_SUM; i++)
            {
                my_deck_textures[i] = CreateSlot(frame_sp, new Vector3(-68f + i % 2 * 135, 170f - 23 * (i / 2), 0f));
                enemy_deck_textures[i] = CreateSlot(frame_sp, new Vector3(-68f + i % 2 * 135, 170f - 23 * (i / 2), 0f));
                enemy_play_textures[i] = CreateSlot(frame_sp, new Vector3(-68f, 170f - 23 * i, 0f));
                enemy_hand_textures[i] = CreateSlot(frame_sp, new Vector3(67f, 170f - 23 * i, 0f));
            }

            card_words_label = NGUITools.AddChild<UILabel>(root_widget.gameObject);
            card_words_label.transform.localScale = new Vector3(1f, 1f, 1f);
            card_words_label.pivot = UIWidget.Pivot.Center;
            card_words_label.color = Color.white;
            card_words_label.width = 600;
            card_words_label.text = "";
            card_words_label.fontSize = 24;
            card_words_label.transform.localPosition = new Vector3(0f, -40f, 0f);
            card_words_label.effectStyle = UILabel.Effect.Outline;
            card_words_label.effectColor = Color.black;
            card_words_label.depth = root_widget.depth + 2;
            card_words_label.gameObject.SetActive(false);

            if (SenCfgMgr.GetInstance().getCfg().showWatchOut == 1)
            {
                thinking_timer_label = NGUITools.AddChild<UILabel>(root_widget.gameObject);
                thinking_timer_label.transform.localScale = new Vector3(1f, 1f, 1f);
                thinking_timer_label.pivot = UIWidget.Pivot.Center;
                thinking_timer_label.color = Color.yellow;
                thinking_timer_label.width = 300;
                thinking_timer_label.text = "";
                thinking_timer_label.fontSize = 24;
                thinking_timer_label.transform.localPosition = new Vector3(0f, 630f, 0f);
                thinking_timer_label.depth = root_widget.depth + 2;

                watchout_label = NGUITools.AddChild<UILabel>(thinking_timer_label.gameObject);
                watchout_label.transform.localScale = new Vector3(1f, 1f, 1f);
                watchout_label.pivot = UIWidget.Pivot.Top;
                watchout_label.color = Color.white;
                watchout_label.width = 300;
                watchout_label.text = "";
                watchout_label.fontSize = 18;
                watchout_label.transform.localPosition = new Vector3(0f, -20f, 0f);
                watchout_label.depth = root_widget.depth + 2;
                thinking_timer_label.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// One card slot: a texture with its label as child 0 and, as child 1, the dark marker
        /// that shows when the card's count is zero.
        /// </summary>
        private UITexture CreateSlot(UISprite frame_sp, Vector3 pos)
        {
            UITexture slot_tx = NGUITools.AddChild<UITexture>(frame_sp.gameObject);
            slot_tx.width = 130;
            slot_tx.height = 22;
            slot_tx.transform.localPosition = pos;
            slot_tx.depth = frame_sp.depth + 1;

            UILabel slot_label = NGUITools.AddChild<UILabel>(slot_tx.gameObject);
            slot_label.transform.localScale = new Vector3(1f, 1f, 1f);
            slot_label.pivot = UIWidget.Pivot.Left;
            slot_label.color = Color.white;
            slot_label.width = 130;
            slot_label.text = "";
            slot_label.fontSize = 15;
            slot_label.transform.localPosition = new Vector3(-63f, 0f, 0f);
            slot_label.depth = slot_tx.depth + 1;

            UISprite slot_marker = NGUITools.AddChild<UISprite>(slot_tx.gameObject);
            slot_marker.atlas = SenUIUtil.GetInstance().common_atlas;
            slot_marker.spriteName = "frame_02";
            slot_marker.width = 130;
            slot_marker.height = 22;
            slot_marker.color = new Color(0f, 0f, 0f, 0.6f);
            slot_marker.transform.localPosition = new Vector3(0f, 0f, 0f);
            slot_marker.depth = slot_tx.depth + 2;
            slot_marker.gameObject.SetActive(false);

            slot_tx.gameObject.SetActive(false);
            return slot_tx;
        }
    }
}
