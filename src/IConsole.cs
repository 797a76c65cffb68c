/*
 * Console host contract that prints and deletes lines, lists commands, runs coroutines and gives
 * access to the local player and its locator.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public interface IConsole
{
	Player LocalPlayer { get; }

	void Print(string output);

	IEnumerable<ConsoleCommand> Commands { get; }

	Coroutine StartCoroutine(IEnumerator coroutine);

	LocalPlayerServiceLocator Locator { get; }

	void DeleteLastLine();
}
