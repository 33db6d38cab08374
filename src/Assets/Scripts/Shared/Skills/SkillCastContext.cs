/*
 * Holds values for a single cast under string keys, shared between a skill's server hooks.
 */
using System.Collections.Generic;

public class SkillCastContext : Dictionary<string, object>
{
}
