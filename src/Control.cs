/*
 * Control component bound to ControlData, with no members of its own.
 */
using UnityEngine;

public class Control : Control<ControlData> { }
