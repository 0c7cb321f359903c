/*
 * A capsule throw that plays its effect at scale 0.2, then hands over to the Special stance.
 */
using EntityStates;

namespace Bulma
{
    internal class SpecialCast : CapsuleThrowState
    {
        public override float effectScale
        {
            get
            {
                return 0.2f;
            }
        }

        public override EntityState State()
        {
            return new Special();
        }
    }
}
