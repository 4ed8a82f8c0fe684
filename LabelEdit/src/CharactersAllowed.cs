namespace LabelEdit
{
    /// <summary>
    /// The characters the edit box accepts and the clamping applied to what is typed.
    /// </summary>
    public enum CharactersAllowed
    {
        All,
        RealNumber,
        SignedInteger,
        UnsignedInteger,
        SignedIntegerHex,
        UnsignedIntegerHex,
        FileName,
    }
}
