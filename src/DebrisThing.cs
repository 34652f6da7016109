/*
 * Thing subclass with no fields of its own. Both constructors forward all arguments to the base,
 * and _CloneForSlomo only performs the base copy.
 */
using System.Windows.Forms;

namespace Valvilio
{
    public class DebrisThing : Thing
    {
        public DebrisThing(JKL _jkl, int _ID, int _UniqueID) :
            base(_jkl, _ID, _UniqueID)
        {
        }

        protected override void _CloneForSlomo(Thing _r, bool allowPuppet)
        {
            base._CloneForSlomo(_r, allowPuppet);
            // This cast throws unless the clone target is itself a DebrisThing.
            DebrisThing r = (DebrisThing)_r;
        }

        public DebrisThing(Thing parent, JKL jkl, int _ID, int _SectorId,
            Vec3 pos, Orient orient, bool ignoreTemplateOrient,
            Template t, Renderer r) :
            base(parent, jkl, _ID, _SectorId, pos, orient, ignoreTemplateOrient, t, r)
        {
        }
    }
}
