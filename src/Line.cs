/*
 * Represents a phone line as an address ID paired with a name, neither of which can be changed
 * after construction, and lets it copy itself.
 */
namespace PELDEBEX.Client.Phone.Device
{
    using System;

    public class Line : ICloneable
    {
        private int m_addressId;

        private string m_name;

        public int AddressId
        {
            get
            {
                return this.m_addressId;
            }
        }

        public string Name
        {
            get
            {
                return this.m_name;
            }
        }

        /// <summary>
        /// Leaves AddressId at 0 and Name at null. Clone uses this constructor and then sets the
        /// private fields directly.
        /// </summary>
        public Line()
        {
        }

        public Line(int addressId, string name)
        {
            this.m_addressId = addressId;
            this.m_name = name;
        }

        /// <summary>
        /// Clone a line object
        /// </summary>
        public Object Clone()
        {
            // Copies both fields into a new instance; the name string is shared between the two
            // objects. Callers must cast the Object result back to Line.
            Line line = new Line();

            line.m_addressId = m_addressId;
            line.m_name = m_name;

            return line;
        }
    }
}
