using UnityEngine;

static partial class Prefabs
{
	static void RegisterMenuItems()
	{
	}
}
