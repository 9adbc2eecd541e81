namespace Base.Ui {
	/// <summary>
	/// バックキーのハンドラ. Returns true when the key is consumed.
	/// </summary>
	public interface IEscapeHandler {
		bool OnEscape();
	}
}
