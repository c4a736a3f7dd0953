/*
 * Two shading choices, where 0 means none and 1 means Phong.
 */
namespace ValtaRa.Graphics
{
    public enum InstancingTechnique
    {
        NoShading = 0,
        PhongShading = 1
    }
}
