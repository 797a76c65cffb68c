/*
 * Concrete terminal bound to the TerminalData network data type.
 */
using KeyValueStorage;
using Transport;
using UnityEngine;

public class Terminal : Terminal<TerminalData>
{
}
