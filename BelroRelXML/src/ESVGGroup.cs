/*
 * Declares an EXMLNode subtype that adds nothing of its own.
 */
namespace BelroRel.XML
{
    public class ESVGGroup : EXMLNode
    {
        public ESVGGroup() { }
    }
}
