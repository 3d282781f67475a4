/*
 * Value block that holds one color, which scripts can read and write and whose R, G, B and A
 * channels are editable as block properties. Set and each channel setter raise the private
 * color-changed event, whose handler re-runs Init to refresh the label, and then raise the general
 * change notification. Channel setters clamp their input to the 0 to 1 range before storing it.
 */
using System;
using Ixtarex.Engine;

namespace Ixtarex.Sequences
{
	[SequenceBlock("Color", "Value")]
	public class ColorBlock : ValueBlock
	{
		private Color color;
		private Connection getConnection;

		public ColorBlock()
		{
			getConnection = AddResult("get", null);

			ColorChanged += ColorBlock_ColorChanged;
		}

		public override void Init()
		{
			base.Init();
			Text = color.ToString();
		}

		public override void Init(IScriptContext context)
		{
			base.Init(context);
		}

		/// <summary>
		/// Unsubscribing around Init keeps any ColorChanged raised during re-initialization from
		/// re-entering this handler; the subscription is restored afterwards.
		/// </summary>
		private void ColorBlock_ColorChanged(object sender, EventArgs e)
		{
			ColorChanged -= ColorBlock_ColorChanged;

			Init();

			ColorChanged += ColorBlock_ColorChanged;
		}

		/// <summary>
		/// Hides an inherited member of the same name; only OnColorChanged raises it.
		/// </summary>
		private new event EventHandler ColorChanged;

		private void OnColorChanged()
		{
			if (ColorChanged != null)
			{
				ColorChanged(this, EventArgs.Empty);
			}
		}

		public override void Set(IScriptContext context, object value)
		{
			color = (Color)value;

			OnColorChanged();
			OnChanged();
		}

		public override object Get(IScriptContext context)
		{
			return color;
		}

		public override bool CanWrite
		{
			get
			{
				return true;
			}
		}
		
		[BlockProperty(Order = 3)]
		public float R
		{
      get
      {
        return this.color.R;
      }
      set
      {
        float colorChannel01;
        int colorChannel255;
        this.GetFormattedColorChannel(value, out colorChannel01, out colorChannel255);
        this.color.R = colorChannel01;
        this.OnColorChanged();
        this.OnChanged();
      }
		}

    [BlockProperty(Order = 4)]
    public float G
    {
      get
      {
        return this.color.G;
      }
      set
      {
        float colorChannel01;
        int colorChannel255;
        this.GetFormattedColorChannel(value, out colorChannel01, out colorChannel255);
        this.color.G = colorChannel01;
        this.OnColorChanged();
        this.OnChanged();
      }
    }

    [BlockProperty(Order = 5)]
    public float B
    {
      get
      {
        return this.color.B;
      }
      set
      {
        float colorChannel01;
        int colorChannel255;
        this.GetFormattedColorChannel(value, out colorChannel01, out colorChannel255);
        this.color.B = colorChannel01;
        this.OnColorChanged();
        this.OnChanged();
      }
    }

    [BlockProperty(Order = 6)]
    public float A
    {
      get
      {
        return this.color.A;
      }
      set
      {
        float colorChannel01;
        int colorChannel255;
        this.GetFormattedColorChannel(value, out colorChannel01, out colorChannel255);
        this.color.A = colorChannel01;
        this.OnColorChanged();
        this.OnChanged();
      }
    }

    /// <summary>
    /// Clamps the value into 0..1 and returns it both as is and scaled to 0..255; for example, 1.4
    /// becomes 1 and 255, and 0.5 becomes 0.5 and 128.
    /// </summary>
    private void GetFormattedColorChannel(float value, out float colorChannel01, out int colorChannel255)
    {
      if ((double)value < 0.0)
        value = 0.0f;
      if ((double)value > 1.0)
        value = 1f;
      colorChannel255 = this.ColorFloatToInt(value);
      colorChannel01 = value;
    }


        [BlockProperty()]
		public override String Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
				OnChanged();
			}
		}

		/// <summary>
		/// Values at or above 1 map to 255, and smaller values are multiplied by 255 and rounded;
		/// Math.Round's default sends halves to the even neighbour, so 127.5 gives 128.
		/// </summary>
		private int ColorFloatToInt(float f)
		{
			return (int)Math.Round((double)(f >= 1.0 ? 255.0 : f * 255.0));
		}
		private float ColorIntToFloat(int i)
		{
			return (float)i / 255;
		}
	}
}
