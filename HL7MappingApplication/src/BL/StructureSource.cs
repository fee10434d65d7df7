/*
 * Two-valued enumeration whose members are HL7 and DICOM.
 */
namespace HL7MappingApplication.BL
{
    public enum StructureSource { HL7, DICOM }
}
