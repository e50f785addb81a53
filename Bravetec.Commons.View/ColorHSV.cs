/*
 * Converts a System.Drawing.Color into hue, saturation and value, keeping alpha aside, and
 * converts back with ToColor. Invert changes the stored components before converting, so the
 * object keeps the inverted values afterwards.
 */
using System;
using System.Drawing;

namespace Bravetec.Commons.View {
	public class ColorHSV {
		private double hue;
		public double Hue {
			get { return hue; }
			set { hue = value; }
		}

		private double saturation;
		public double Saturation {
			get { return saturation; }
			set { saturation = value; }
		}

		private double value;
		public double Value {
			get { return this.value; }
			set { this.value = value; }
		}

		private int alpha;

		public ColorHSV(Color color) {
			int max = Math.Max(color.R, Math.Max(color.G, color.B));
			int min = Math.Min(color.R, Math.Min(color.G, color.B));

			alpha = color.A;
			hue = color.GetHue();
			// Saturation is 1 - min/max. For example, RGB(200,100,50) gives 1 - 50/200 = 0.75.
			// Black (max 0) gets 0 instead of a division by zero.
			saturation = (max == 0) ? 0 : 1d - (1d * min / max);
			value = max / 255d;
		}

		public Color Invert() {
			// The hue turns half a circle. Weakly saturated or dark colours also have their value
			// flipped (0.1 becomes 0.9), since a hue shift alone changes them little.
			hue = (hue + 180) % 360;
			if ((saturation < 0.2) || (value < 0.2)) {
				value = 1 - value;
			}

			return ToColor();
		}

		public Color ToColor() {
			// hi picks the 60-degree sector and f is the fraction within it. Hue 150 gives 150/60
			// = 2.5, so hi = 2 and f = 0.5.
			int hi = Convert.ToInt32(Math.Floor(hue/60)) % 6;
			double f = hue / 60 - Math.Floor(hue / 60);

			double scaledValue = value*255;
			int v = Convert.ToInt32(scaledValue);
			int p = Convert.ToInt32(scaledValue * (1 - saturation));
			int q = Convert.ToInt32(scaledValue * (1 - f * saturation));
			int t = Convert.ToInt32(scaledValue * (1 - (1 - f) * saturation));

			if (hi == 0)
				return Color.FromArgb(alpha, v, t, p);
			else if (hi == 1)
				return Color.FromArgb(alpha, q, v, p);
			else if (hi == 2)
				return Color.FromArgb(alpha, p, v, t);
			else if (hi == 3)
				return Color.FromArgb(alpha, p, q, v);
			else if (hi == 4)
				return Color.FromArgb(alpha, t, p, v);
			else
				return Color.FromArgb(alpha, v, p, q);
		}
	}
}
