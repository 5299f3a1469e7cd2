/*
 * Maps an Animation struct to an SEAnimation only when its Name is "Default"; any other type or
 * name yields null.
 */
using HMI.Core;
using System;

namespace HMI.Actions
{
    public static class AnimationFactory
    {
        public static SEAnimation CreateAnimation(CoreStruct coreStruct)
        {
            if (!coreStruct.Type.Equals("Animation")) return null;

            switch (coreStruct.Name)
            {
                case "Default":
                    return new SEAnimation(coreStruct);
                default:
                    return null;
            }
        }
    }
}
