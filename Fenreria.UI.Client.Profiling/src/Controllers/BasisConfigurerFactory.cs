/*
 * Chooses the configurer class for a beam-width basis type, and every configurer it builds shares
 * one programmable settings manager. Each call builds a new configurer; a BasisConfigurer
 * registers a settings callback that is removed when it is disposed.
 */
using System;
using EvsaLix.Results;
using Fenreria.Interfaces.ResultEngine;

namespace Fenreria.UI.Client.Controllers
{
    public class BasisConfigurerFactory : IBasisConfigurerFactory
    {
        private readonly IManageProgrammableSettings _settingsManager;
        public BasisConfigurerFactory(IManageProgrammableSettings settingsManager)
        {
            _settingsManager = settingsManager;
        }
        #region Implementation of IBasisConfigurerFactory

        public IBasisConfigurer GetConfigurer(BeamWidthBasisType basisType)
        {
            switch(basisType)
            {
                // These four types share the generic BasisConfigurer, parameterised only by the
                // type passed in.
                case BeamWidthBasisType.GaussianBoundingBox:
                case BeamWidthBasisType.ISOD4Sigma:
                case BeamWidthBasisType.PercentAboveMaximum:
                case BeamWidthBasisType.PercentOfMaximum:
                    return new BasisConfigurer(_settingsManager, basisType);
                // Knife edge and percent clip get dedicated configurer classes; percent clip is
                // also passed its type.
                case BeamWidthBasisType.KnifeEdge:
                    return new KnifeEdgeBasisConfigurer(_settingsManager);
                case BeamWidthBasisType.PercentClip:
                    return new PercentClipBasisConfigurer(_settingsManager, basisType);
                case BeamWidthBasisType.LocalGaussian:
                case BeamWidthBasisType.ValuePercent:
                case BeamWidthBasisType.Width:
                    throw new NotImplementedException();
                // Any value not listed above throws ArgumentOutOfRangeException.
                default: throw new ArgumentOutOfRangeException(nameof(basisType), basisType, null);
            }
        }
        #endregion
    }
}
