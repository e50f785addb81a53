/*
 * Defines two operation levels, Primary and Secondary.
 */
namespace Bravetec.Commons.View.Forms {
	public enum OperationLevel { Primary, Secondary }
}
