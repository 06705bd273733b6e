namespace WelveLio
{
    /// <summary>
    /// Completes once at least the configured number of characters of text has arrived.
    /// </summary>
    public class Chars : NumberOfBytes
    {
        public Chars(){}

        public override void configure(Device d)
        {
            base.configure(d);
            this.numBytes = Profile.prepareInt(this.get("chars"));
            this.charsPerByte = 1;
        }
    }
}
