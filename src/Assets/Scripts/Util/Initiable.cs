namespace Assets.Scripts.Util
{
    /// <summary>Something that can be reset to its initial state.</summary>
    public interface Initiable
    {
        void Init();
    }
}
