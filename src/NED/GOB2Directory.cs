using System;

namespace Valvilio.NED
{
    /// <summary>
    /// A GOB archive of the new form ("GOB " header; also .goo files) as an editor container. It
    /// reads like GOBDirectory and writes the new form, which keeps folders.
    /// </summary>
    public class GOB2Directory : GOBDirectory
    {
        public GOB2Directory(string _name)
            : base(_name)
        {
        }

        /// <summary>
        /// Inner paths can be much longer than the old form's 13-character names.
        /// </summary>
        public override int GetColWidth(int n)
        {
            if (n == 0)
                return 20;
            return base.GetColWidth(n);
        }

        public override ContainerCreator GetContainerCreator(string name)
        {
            return new GOB2Creator(name);
        }
    }
}
