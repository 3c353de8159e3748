/*
 * A package type for toolboxes that adds nothing to the base package.
 */
using UnityEngine;

public class ToolboxPackage : Package
{
}
