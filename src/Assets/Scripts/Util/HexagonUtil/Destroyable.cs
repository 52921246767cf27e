/*
 * Contract for self-destroying objects; ICellGrid requires it of its cells.
 */
namespace Assets.Scripts.Util.HexagonUtil
{
    public interface Destroyable
    {
        void Destroy();
    }
}
