/*
 * Declares an empty class whose only member is a parameterless constructor.
 */
using LandeTec.GarneLorMods;

namespace LandeTec.Application.AttachmentLogic
{
    public class AttachmentFactory
    {
        public AttachmentFactory() { }
    }
}
