// Stand-in for the GongSolutions.Wpf.DragDrop library (outside code that no package registry here
// serves): the type helper the program's drop handlers call. Written from those callers.
using System;
using System.Collections;

namespace GongSolutions.Wpf.DragDrop.Utilities
{
    public static class TypeUtilities
    {
        /// <summary>
        /// The most derived class all the (non-null) items are instances of; object when there are
        /// none. Example: a Button and a CheckBox give ButtonBase.
        /// </summary>
        public static Type GetCommonBaseClass(IEnumerable items)
        {
            Type common = null;
            foreach (object item in items)
            {
                if (item == null)
                {
                    continue;
                }

                Type type = item.GetType();
                if (common == null)
                {
                    common = type;
                }
                while (!common.IsAssignableFrom(type))
                {
                    common = common.BaseType;
                }
            }
            return common ?? typeof(object);
        }
    }
}
