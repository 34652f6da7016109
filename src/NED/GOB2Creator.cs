namespace Valvilio.NED
{
    /// <summary>
    /// Writes a GOB of the new form: "GOB ", version 0x14, index offset 12, the index (128-character
    /// inner paths with '\' separators), then the data.
    /// </summary>
    public class GOB2Creator : GOBCreator
    {
        public GOB2Creator(string name)
            : base(name, true)
        {
        }
    }
}
