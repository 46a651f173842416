/*
 * On Awake, runs Init before the singleton's own Awake, clears
 * CCScenesManager.LoadedFromManagerScene, then calls CCScenesManager.LoadCCScenesManagerScene(true).
 */
using Polyglot;
using ELLEDEX;
using UnityEngine;

public class SceneManagerLoader : Singleton<SceneManagerLoader>
{
	protected override void Awake()
	{
		Init();
		base.Awake();
		CCScenesManager.LoadedFromManagerScene = false;
		CCScenesManager.LoadCCScenesManagerScene(true);
	}
}
