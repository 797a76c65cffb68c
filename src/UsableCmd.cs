/*
 * Closes the generic UsableCmd over plain UsableData.
 */
using UnityEngine;

public class UsableCmd : UsableCmd<UsableData>
{
}
