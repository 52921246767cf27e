namespace Assets.Scripts.App
{
    /// <summary>App-level choices that depend on the game variant (ARCORING: square board).</summary>
    public static class GameApp
    {
        /// <summary>Key of GameSettings.ChoiceFields for the keypad: the square (TET) family, player or creator, decimal or base 16.</summary>
        public static string ChoiceFieldKey(bool isPlayLike, bool base16)
        {
            string key = isPlayLike ? "TETPLAYER" : "TETCREATOR";
            return base16 ? key + "_BASE16" : key;
        }
    }
}
