/*
 * XML shape of positions.xml: one root position for the top of the hierarchy, then one position
 * per other employee, linked to its manager through parent_position_id.
 */
using System.Xml.Serialization;

namespace TelraVex.Models
{
    [XmlType("positions")]
    public class PositionsXmlModel
    {
        [XmlElement(ElementName = "root")]
        public PositionXmlModel Root { get; set; }

        /// <summary>
        /// XmlElement on an array emits repeated position siblings with no wrapping element.
        /// </summary>
        [XmlElement(ElementName = "position")]
        public PositionXmlModel[] Positions { get; set; }
    }

    [XmlType("position")]
    public class PositionXmlModel
    {
        [XmlElement(ElementName = "position_title")]
        public string PositionTitle { get; set; }

        [XmlElement(ElementName = "position_id")]
        public string PositionId { get; set; }

        [XmlElement(ElementName = "parent_position_id")]
        public string ParentPositionId { get; set; }

        [XmlElement(ElementName = "employee_id")]
        public string EmployeeId { get; set; }

        /// <summary>
        /// Keeps the root position free of an empty parent element.
        /// </summary>
        public bool ShouldSerializeParentPositionId()
        {
            return !string.IsNullOrWhiteSpace(ParentPositionId);
        }
    }
}
