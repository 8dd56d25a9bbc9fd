namespace Seagull.Security
{
     // this class was auto-generated - do not modify

     static internal class ElementAttributeOption
     {
         /// <summary>
         /// These spellings match the output of bool.ToString, "True" and "False".
         /// </summary>
         public const string True = "True";
         public const string False = "False";
     }
}
