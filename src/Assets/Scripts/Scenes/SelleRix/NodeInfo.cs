namespace Assets.Scripts.Scenes.SelleRix
{
    /// <summary>One entry (file or folder) of the saved-games store.</summary>
    public class NodeInfo
    {
        public string Name { get; }
        public bool IsFolder { get; }
        public string FullPath { get; }

        public NodeInfo(string name, bool isFolder, string fullPath)
        {
            Name = name;
            IsFolder = isFolder;
            FullPath = fullPath;
        }
    }
}
