/*
 * Delegate type receiving a list of MsgRule objects and a FromSourceSwitch flag.
 */
using HL7MAPPING;
using System.Collections.Generic;

namespace HL7MappingApplication.Components
{
    public delegate void LoadRulesForEventTypeHandler(List<MsgRule> rules, bool FromSourceSwitch);
}
