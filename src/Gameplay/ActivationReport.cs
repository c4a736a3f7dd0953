/*
 * Holds one queued activation request: an index, a model index and an activation type. The
 * parameterless form marks an unused slot with -1 indices and the Null type.
 */
using System;
using Microsoft.Xna.Framework;

namespace ValtaRa.Gameplay
{
    public class ActivationReport
    {
        public int Index;
        public int ModelIndex;
        public ActivationType ActivationType;

        public ActivationReport()
        {
            Index = ModelIndex = -1;
            ActivationType = ActivationType.Null;
        }

        public ActivationReport(int index, int modelIndex, ActivationType activationType)
        {
            Index = index;
            ModelIndex = modelIndex;
            ActivationType = activationType;
        }
    }
}
