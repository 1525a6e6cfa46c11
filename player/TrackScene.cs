using UnityEngine;

static class TrackScene
{
	public static void Build(int world, int track)
	{
	}
}
