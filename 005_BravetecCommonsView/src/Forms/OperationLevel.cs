namespace Bravetec.Commons.View.Forms {
	public enum OperationLevel { Main, Secondary }
}
