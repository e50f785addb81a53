namespace Bravetec.Commons.View.Resources {
	/// <summary>
	/// Strongly typed access to the logos of Logos.resx.
	/// </summary>
	internal class Logos {
		private static global::System.Resources.ResourceManager resourceMan;

		internal static global::System.Resources.ResourceManager ResourceManager {
			get {
				if (object.ReferenceEquals(resourceMan, null)) {
					resourceMan = new global::System.Resources.ResourceManager("Bravetec.Commons.View.Resources.Logos", typeof(Logos).Assembly);
				}
				return resourceMan;
			}
		}

		internal static System.Drawing.Bitmap LogoPelvalia150 {
			get {
				return (System.Drawing.Bitmap)ResourceManager.GetObject("LogoPelvalia150");
			}
		}
	}
}
