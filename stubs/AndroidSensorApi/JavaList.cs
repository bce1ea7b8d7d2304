// Stand-in for the Java sensor library: the java.util.List objects it hands out (scan results, paired sensor nodes).
using System.Collections.Generic;
using System.Linq;

namespace com.com.belletro
{
    public class JavaList
    {
        readonly List<object> m_Items;

        public JavaList(IEnumerable<object> items)
        {
            m_Items = items.ToList();
        }

        public int size()
        {
            return m_Items.Count;
        }

        public object get(int index)
        {
            return m_Items[index];
        }
    }
}
