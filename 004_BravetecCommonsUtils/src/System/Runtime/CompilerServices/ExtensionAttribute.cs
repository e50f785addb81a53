namespace System.Runtime.CompilerServices
{
	/// <summary>
	/// Allows extension methods to be declared on a framework version that lacks this attribute.
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Method)]
	public sealed class ExtensionAttribute : Attribute
	{
		/// <summary>
		/// The compiler looks for this type by its name, which lets the "this" parameters in
		/// IPUtils compile on .NET 2.0.
		/// </summary>
		public ExtensionAttribute()
		{
		}
	}
}
