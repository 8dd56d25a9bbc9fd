/*
 * Holds string constants for attribute names, so the code that reads and writes attributes shares
 * one spelling of each name, for example for rights, signatures and encryption keys.
 */
namespace Seagull.Security
{
     // this class was auto-generated - do not modify

     static internal class ElementAttribute
     {
         public const string Enabled = "Enabled";
         public const string Method = "Method";
         public const string ErrorHandling = "ErrorHandling";
         public const string File = "File";
         public const string ID = "ID";
         public const string Name = "Name";
         public const string AllowLoginOverride = "AllowLoginOverride";
         public const string SID = "SID";
         public const string Domain = "Domain";
         public const string Application = "Application";
         public const string Allow = "Allow";
         public const string Deny = "Deny";
         public const string Actions = "Actions";
         public const string CreationDate = "CreationDate";
         public const string Password = "Password";
         /// <summary>
         /// This has the same value as Name, so an encryption key's name is stored in the ordinary
         /// Name attribute and the two constants always match the same attribute.
         /// </summary>
         public const string EncryptionKeyName = "Name";
         public const string Comments = "Comments";
         public const string Primary = "Primary";
         public const string Version = "Version";
         public const string EncryptWhenSaving = "EncryptWhenSaving";
         public const string Caption = "Caption";
         public const string UserDefinedPermissions = "UserDefinedPermissions";
         public const string DeferToLocalSecurity = "DeferToLocalSecurity";
         public const string IsActiveKey = "IsActiveKey";
     }
}
