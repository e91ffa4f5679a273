namespace GameLoader.Download
{
	/**
	 * ダウンロード状態.
	 */
    internal enum DownloadStateCode : int {
		/**
		 * 成功.
		 */
		Success = 0,

		/**
		 * 失敗.
		 */
		Fail = 1,

		/**
		 * エラー.
		 */
        Error = 2
	}
}
