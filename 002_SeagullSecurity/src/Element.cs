/*
 * Holds string constants for element names, so code that builds or reads elements shares one
 * spelling of each name instead of repeating literals.
 */
namespace Seagull.Security
{
     // this class was auto-generated - do not modify

     static internal class Element
     {
         public const string Security = "Security";
         public const string SecurityStorage = "SecurityStorage";
         public const string SecurityOptions = "SecurityOptions";
         public const string Applications = "Applications";
         public const string Application = "Application";
         public const string UserRights = "UserRights";
         public const string ApplicationRights = "ApplicationRights";
         public const string Logging = "Logging";
         public const string ApplicationLogging = "ApplicationLogging";
         /// <summary>
         /// The constant's name differs from its value, so code using DigitalSignatures reads or
         /// writes an element named ElectronicSignatures.
         /// </summary>
         public const string DigitalSignatures = "ElectronicSignatures";
         public const string ApplicationSignature = "ApplicationSignature";
         public const string Encryption = "Encryption";
         public const string EncryptionKey = "EncryptionKey";
     }
}
