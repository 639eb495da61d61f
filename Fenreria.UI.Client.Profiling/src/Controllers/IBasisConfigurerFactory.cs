/*
 * Maps a beam-width basis type to the configurer object that handles that basis.
 */
using Fenreria.UI.Client.Controllers;

namespace Fenreria.UI.Client.Controllers
{
    public interface IBasisConfigurerFactory
    {
        IBasisConfigurer GetConfigurer(EvsaLix.Results.BeamWidthBasisType basisType);
    }

}
