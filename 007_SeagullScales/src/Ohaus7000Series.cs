namespace Seagull.Scales
{
    /// <summary>Decodes Ohaus 7000 Series messages.  If string doesn't match pattern, stream is parsed for a new Ohaus 7000 Series message.
    /// To lock on a sequence, three messages are required.  When the last matching
    /// message is valid, it's saved to make parsing faster the next time.</summary>
    public class Ohaus7000Series : Ohaus5000Series
    {
        /// <summary>Constructor</summary>
        /// <remarks>Overrides the name of the class but performs the exact same functionality.</remarks>
        public Ohaus7000Series()
            : base("Ohaus 7000 Series")
        {
            //  Two built in applications available: Check Weighing "C.CCX" and Dynamic Weighing "D.DDX".
            //  When receipt of commands "IP", "SP" and "P", an incorrect "*" or "Formerly weighing" message 
            //  will be displayed immediately after the response is sent to the host...
            //  therefore, no command tweaking will help this factory condition

            //  Host Mode Ascii                 Host Mode Ascii With Units
            //  SI <CRLF>                       SIU <CRLF>
            //  " 0.00 lb" <CR> <LF>            " 0.00 lb" <CR> <LF>
            //  SU <CRLF>                       SUU <CRLF>
            //  " 1.00282" <NUL> <CR> <LF>      " 1.00282" <NUL> <CR> <LF>
            //  IU <CRLF>                       IUU <CRLF>
            //  " C.CC X" <CR> <LF>             " C.CC X" <CR> <LF>
            //  ZI <CRLF>                       ZIU <CRLF>
            //  " ð.ðð0.00 lb" <CR> <LF>        " ð.ðð0.00 lb" <CR> <LF>
            //  ZU <CRLF>                       ZUU <CRLF>
            //  " ð.ðð1.00282" <NUL> <CR> <LF>  " ð.ðð1.00282" <NUL> <CR> <LF>
            //  ID<CRLF>                        IDU <CRLF>
            //  " D.DD X" <CR> <LF>             " D.DD X" <CR> <LF>
            //  ZI <CRLF>                       ZIU <CRLF>
            //  " ð.ðð 0.00 kg" <CR> <LF>       " ð.ðð 0.00 kg" <CR> <LF>
            //  ZU <CRLF>                       ZUU <CRLF>
            //  " ð.ðð 1.00282" <NUL> <CR> <LF> " ð.ðð 1.00282" <NUL> <CR> <LF>
        }

        #region ICloneable Members

        /// <summary>See <see cref="ICloneable.Clone" /></summary>
        /// <remarks>Supports cloning, which creates a new instance of a class with the same value as an existing instance.</remarks>
        public override object Clone() { Ohaus7000Series dst = null; return base.GenericClone(ref dst); }

        #endregion
    }
}
