/*
 * Empty subclass of Singleton<Env>; it adds no members of its own.
 */
using UnityEngine;

public class Env : Singleton<Env>
{

}
