/*
 * An Ohaus Adventurer with its own name; the commands and reply pattern come from OhausAdventurer
 * unchanged.
 */
namespace Seagull.Scales
{
    public class OhausCHBx11 : OhausAdventurer
    {
        public OhausCHBx11()
            : base("Ohaus CHBx11")
        {
        }

        public override object Clone()
        {
            OhausCHBx11 clone = null;

            return GenericClone(ref clone);
        }
    }
}
