/*
 * Holds global static cheat switches; two start off, one starts on.
 */
using UnityEngine;

// Grows to store cheats.
public static class CheatVariables
{
	public static bool FakeChallenge = false;
	public static bool FakeChallengeMpi = false;
	
	public static bool UnfocusDisconnectsFakeSensors = true;
}
