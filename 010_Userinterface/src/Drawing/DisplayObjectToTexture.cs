/*
 * Renders a display-list object into a `BitmapData` and binds that bitmap's texture handle to
 * named sampler parameters of one or more materials. Each (material, parameter) binding is
 * recorded so it can be undone later by pointing the parameter at a transparent solid texture.
 * `UpdateTexture` must be called after the display object changes, since nothing redraws
 * automatically. Once `Clear` runs, the bitmap is gone and further updates do nothing.
 * `DisplayTextToTexture` builds a single-line text container and redraws whenever its text
 * changes, while `TextToTexture` creates a new square bitmap per call and binds it to a
 * `MaterialComponent`'s `DiffuseSampler` with no unbinding.
 */
using Ixtarex.Engine.UI.Flash.Display;
using System;
using Ixtarex.Engine;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Flash.Geom;
using UserInterface.Config;
using Ixtarex.Util;

namespace UserInterface.Drawing
{
    public class DisplayObjectToTexture {
        protected BitmapData _bitmapData;
        protected Vector2 _textureSize;
        public virtual DisplayObject DisplayObj {get;set;}
        /// <summary>
        /// At most one entry per material, because `SetMaterial` unbinds an existing entry for the
        /// same material before adding the new one.
        /// </summary>
        protected List<Tuple<Material, IMaterialParameter>> BindMaterials {get;set;} = new List<Tuple<Material, IMaterialParameter>>();

        /// <summary>
        /// Lets a subclass create its own bitmap and size before binding, as `DisplayTextToTexture`
        /// does, instead of drawing in the public constructor.
        /// </summary>
        protected DisplayObjectToTexture(){}
        /// <summary>
        /// Without `textureSize`, the object's local bounds are used and truncated by the int
        /// casts; for example, bounds of 100.7×40.2 give a 100×40 bitmap. The material is bound
        /// before the first draw, so it shows the rendered object immediately.
        /// </summary>
        public DisplayObjectToTexture(DisplayObject obj, Material mat = null, string matParameter = null, Vector2? textureSize = null, bool transparent = true){
            DisplayObj = obj;
            _textureSize = textureSize ?? new Vector2(obj.LocalBounds.Width, obj.LocalBounds.Height);
            _bitmapData = new BitmapData((int)_textureSize.X, (int)_textureSize.Y, transparent);
            SetMaterial(mat, matParameter);
            UpdateTexture();
        }

        /// <summary>
        /// Runs `Clear` when the object is collected, so bound materials are reset to a transparent
        /// texture rather than keeping this bitmap's handle.
        /// </summary>
        ~DisplayObjectToTexture(){
            Clear();
        }

        /// <summary>
        /// A null material is ignored, and a null or empty parameter falls back to
        /// `DiffuseSampler`. Rebinding the same material first resets its old parameter, even if
        /// the new parameter name differs.
        /// </summary>
        public void SetMaterial(Material mat, string parameter = null){
            if(mat != null){
                UnbindMaterial(mat);
                if(string.IsNullOrEmpty(parameter))
                    parameter = "DiffuseSampler";
                var parameterSetter = mat.GetParameter(parameter);
                parameterSetter.SetValueTexture(_bitmapData.TextureHandle);
                BindMaterials.Add(new Tuple<Material, IMaterialParameter>(mat, parameterSetter));
            }
        }

        /// <summary>
        /// Only the first matching entry is handled; an unbound material does nothing. Each
        /// successful unbind creates a new transparent solid-color texture for the parameter.
        /// </summary>
        public void UnbindMaterial(Material mat){
            var material = BindMaterials.Find(m => m.Item1 == mat);
            if(material != null){
                var normalTex = Texture2D.FromSolidColor(new Color(0f,0f,0f,0f), PixelFormat.A8R8G8B8);
                material.Item2.SetValueTexture(normalTex.Handle);
                BindMaterials.Remove(material);
            }
        }

        /// <summary>
        /// Clearing before drawing keeps earlier content from showing through transparent areas;
        /// after `Clear`, `_bitmapData` is null and this does nothing.
        /// </summary>
        public void UpdateTexture(){
            if(_bitmapData != null){
                _bitmapData.Clear();
                _bitmapData.Draw(DisplayObj);
            }
        }

        public void Clear(){
            // Enumerates a copy because `UnbindMaterial` removes entries from `BindMaterials`, and
            // a list may not be modified while it is being enumerated.
            BindMaterials.ToList().ForEach(m => UnbindMaterial(m.Item1));
            _bitmapData?.Clear();
            _bitmapData = null;
        }
    }

    public class DisplayTextToTexture : DisplayObjectToTexture {
        Textfield _textField;
        DisplayObjectContainer _container;

        /// <summary>
        /// Backed by the container field; assigning anything that isn't a `DisplayObjectContainer`
        /// stores null through `as`.
        /// </summary>
        public override DisplayObject DisplayObj { 
            get => _container;
            set => _container = value as DisplayObjectContainer; 
        }
        public string Text{
            get => _textField?.Text ?? "";
            // Skips redraws when the text is unchanged. Since the field starts with "", passing
            // the default text "" to the constructor leaves the bitmap undrawn until a different
            // text is set.
            set { if(_textField != null && _textField.Text != value) UpdateText(value); }
        }

        /// <summary>
        /// Uses the protected base constructor, so the base constructor's drawing doesn't run. The
        /// white background is added before the text field so it sits beneath it, and the bitmap is
        /// bound to the material before the first text draw.
        /// </summary>
        public DisplayTextToTexture(Material mat, Vector2 textureSize, int fontSize, string fontName = Constants.RAJDHANI_SEMIBOLD, string text = "", bool useDropShadow = true, bool useWhiteBG = false, uint textColor = 12369084, string matParameter = null){
            _container = new DisplayObjectContainer();
            if(useWhiteBG){
                var whiteBG = new Sprite();
                whiteBG.Graphics.BeginFill(Color32.White);
                whiteBG.Graphics.DrawRect(0,0,textureSize.X,textureSize.Y);
                whiteBG.Graphics.EndFill();
                _container.AddChild(whiteBG);
            }
            _textureSize = textureSize;
            _textField = new Textfield() {
                TextColor = textColor,
                Multiline = false,
                WordWrap = false,
                FontName = fontName,
                AntiSpillType = Ixtarex.Engine.UI.Flash.Text.AntiSpillType.None | Ixtarex.Engine.UI.Flash.Text.AntiSpillType.None,
                Align = TextFormatAlign.Center,
                VAlign = TextFormatVAlign.Bottom,
                Width = textureSize.X,
                Height = textureSize.Y,
                FontSize = fontSize,
                Text = ""
            };

            // The drop shadow and the black glow are applied in that order.
            if(useDropShadow){
                var dropShadow = new DropShadowFilter(2f,2f,0.5f,false);
                var glow = new GlowFilter(new Color32(0,0,0,255),1f,1f,5f,false);
                _textField.Filters = new Filter[]{dropShadow,glow};
            }
            _container.AddChild(_textField);
            _bitmapData = new BitmapData((int)_textureSize.X, (int)_textureSize.Y, true);
            SetMaterial(mat, matParameter);
            Text = text;
        }

        /// <summary>
        /// Writes the string to both `Text` and `HtmlText`, then redraws the whole container,
        /// background included.
        /// </summary>
        void UpdateText(string text){
            _textField.Text = text;
            _textField.HtmlText = text;
            UpdateTexture();
        }
    }

    public class TextToTexture
    {
        /// <summary>
        /// `_textureSize` is the side length of a square bitmap.
        /// </summary>
        int _textureSize, _fontSize;
        string _fontName;
        BitmapData _bitmapData;
        
        public TextToTexture(int textureSize, int fontSize, string fontName)
        {
            _textureSize = textureSize;
            _fontSize = fontSize;
            _fontName = fontName;
        }

        /// <summary>
        /// Each call allocates a new bitmap, draws the text, then binds it, so the material always
        /// points at the latest bitmap and the previous one is no longer referenced here.
        /// </summary>
        public void UpdateBitmap(string text, MaterialComponent material)
        {
            _bitmapData = new BitmapData(_textureSize, _textureSize, true);
            UpdateBitmapData(text);
            BindToMaterial(material);
        }

        /// <summary>
        /// Always targets the `DiffuseSampler` parameter of the component's material.
        /// </summary>
        void BindToMaterial(MaterialComponent material)
        {
            var diffuseTexture = material.Material.GetParameter("DiffuseSampler");
            diffuseTexture.SetValueTexture (_bitmapData.TextureHandle);
        }
        
        /// <summary>
        /// Builds a new text field on every call, sized to the full square.
        /// </summary>
        void UpdateBitmapData(string text)
        {
            var textField = new Textfield() {
                TextColor = 12369084,
                Multiline = false,
                WordWrap = false,
                FontName = _fontName,
                AntiSpillType = Ixtarex.Engine.UI.Flash.Text.AntiSpillType.None | Ixtarex.Engine.UI.Flash.Text.AntiSpillType.None,
                Align = TextFormatAlign.Center,
                VAlign = TextFormatVAlign.Bottom,
                Width = (float)_textureSize,
                Height = (float)_textureSize,
                FontSize = (int)_fontSize,
                Text = text
            };

            var dropShadow = new DropShadowFilter(2f,2f,0.5f,false);
            var glow = new GlowFilter(new Ixtarex.Engine.Color32(0,0,0,255),6f,6f,2f,false);
            // These assignments replace the blur and strength passed to the constructor, so the
            // glow ends up with blur 1 and strength 5.
            glow.BlurX = 1;
            glow.BlurY = 1;
            glow.Strength = 5;
            textField.Filters = new Filter[]{dropShadow,glow};

            // Cleared before drawing, even though the bitmap was just created in `UpdateBitmap`.
            _bitmapData.Clear();
            _bitmapData.Draw(textField);
        }
    }
}
