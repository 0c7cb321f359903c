/*
 * Skill definition that blocks every non-primary skill while the owning BulmaBehaviour is driving
 * or has canExecute cleared. OnAssigned caches the body's behaviour and skill locator for each
 * slot, and IsExecutable reads them back for both CanExecute and IsReady.
 */
using JetBrains.Annotations;
using RoR2;
using RoR2.Skills;

namespace Bulma
{
    internal class BulmaSkillDef : SkillDef
    {
        private class InstanceData : BaseSkillInstanceData
        {
            public BulmaBehaviour behaviour;
            public SkillLocator skillLocator;
        }

        public override BaseSkillInstanceData OnAssigned([NotNull] GenericSkill skillSlot)
        {
            return new InstanceData
            {
                behaviour = skillSlot.GetComponent<BulmaBehaviour>(),
                skillLocator = skillSlot.GetComponent<SkillLocator>()
            };
        }

        /// <summary>
        /// The skill is allowed whenever either component is missing or the slot is the primary.
        /// The cast expects skillInstanceData to be the object created by OnAssigned.
        /// </summary>
        internal static bool IsExecutable([NotNull] GenericSkill skillSlot)
        {
            InstanceData instanceData = (InstanceData)skillSlot.skillInstanceData;
            BulmaBehaviour behaviour = instanceData.behaviour;
            SkillLocator skillLocator = instanceData.skillLocator;
            if (behaviour && skillLocator)
            {
                if (skillSlot != skillLocator.primary)
                {
                    return !behaviour.driving && behaviour.canExecute;
                }
            }
            return true;
        }

        public override bool CanExecute([NotNull] GenericSkill skillSlot)
        {
            return IsExecutable(skillSlot) && base.CanExecute(skillSlot);
        }

        public override bool IsReady([NotNull] GenericSkill skillSlot)
        {
            return base.IsReady(skillSlot) && IsExecutable(skillSlot);
        }
    }
}
