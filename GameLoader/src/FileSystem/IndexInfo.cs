namespace GameLoader.FileSystem
{
    /// <summary>
    /// One entry of the store's index: where a file's bytes lie in the pkg.
    /// </summary>
    public class IndexInfo
    {
        public string FileName { get; set; }

        public long Offset { get; set; }

        public long Length { get; set; }
    }
}
