/*
 * The other part of SenUIUtil: the button every panel of the add-on is built from.
 */
using UnityEngine;

namespace MeldeRia
{
    public partial class SenUIUtil
    {
        /// <summary>
        /// Adds a button at (x, y) under root: a sprite from common_atlas of width by height (type
        /// 4 is the round decision button, any other type the common one), a UIButton with its
        /// off, hover and pressed sprites, and a collider. A text adds a child label named
        /// "SenButtonTextLabel", which UpdateButtonText finds; a text_size above 0 sets its font
        /// size. A texture path adds a child texture loaded from it.
        /// </summary>
        public GameObject CreateButton(UIWidget root, float x, float y, int width, int height, string texture, string text, int type = 1, int text_size = 0)
        {
            string sprite_name = type == 4 ? "btn_decision_04" : "btn_common_01_m";

            UISprite btn_sprite = NGUITools.AddChild<UISprite>(root.gameObject);
            btn_sprite.atlas = common_atlas;
            btn_sprite.spriteName = sprite_name + "_off";
            btn_sprite.width = width;
            btn_sprite.height = height;
            btn_sprite.transform.localPosition = new Vector3(x, y, 0f);
            btn_sprite.depth = root.depth + 1;

            UIButton btn = btn_sprite.gameObject.AddComponent<UIButton>();
            btn.normalSprite = sprite_name + "_off";
            btn.hoverSprite = sprite_name + "_off";
            btn.pressedSprite = sprite_name + "_on";
            btn_sprite.gameObject.AddComponent<BoxCollider>().size = new Vector3(width, height, 0f);

            if (text != null)
            {
                UILabel btn_label = NGUITools.AddChild<UILabel>(btn_sprite.gameObject);
                btn_label.name = "SenButtonTextLabel";
                btn_label.transform.localScale = new Vector3(1f, 1f, 1f);
                btn_label.pivot = UIWidget.Pivot.Center;
                btn_label.color = Color.white;
                btn_label.width = width;
                btn_label.text = text;
                if (text_size > 0)
                {
                    btn_label.fontSize = text_size;
                }
                btn_label.transform.localPosition = new Vector3(0f, 0f, 0f);
                btn_label.depth = btn_sprite.depth + 1;
            }

            if (texture != null)
            {
                UITexture btn_texture = NGUITools.AddChild<UITexture>(btn_sprite.gameObject);
                btn_texture.mainTexture = Resources.Load<Texture>(texture);
                btn_texture.width = width;
                btn_texture.height = height;
                btn_texture.transform.localPosition = new Vector3(0f, 0f, 0f);
                btn_texture.depth = btn_sprite.depth + 1;
            }

            return btn_sprite.gameObject;
        }
    }
}
