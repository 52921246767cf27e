// Replacement for SimpleJSON.NET (not served): only the members the game calls.
namespace SimpleJSON
{
    public enum JObjectKind
    {
        Object,
        Array,
        String,
        Number,
        Boolean,
        Null
    }
}
