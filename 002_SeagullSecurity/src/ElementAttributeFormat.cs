namespace Seagull.Security
{
     // this class was auto-generated - do not modify

     // for reference - the XML value is converted to ulong and output using XRightsFormat resulting in 00000000
     static internal class ElementAttributeFormat
     {
         /// <summary>
         /// X8 gives eight uppercase hex digits, zero-padded, so 255 becomes 000000FF.
         /// </summary>
         public const string RightsFormat = "X8";
     }
}
