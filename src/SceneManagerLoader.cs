/*
 * On Awake, runs Init before the singleton's own Awake, clears
 * ScenesManager.LoadedFromManagerScene, then calls ScenesManager.LoadCCScenesManagerScene(true).
 */
using Polyglot;
using ELLEDEX;
using UnityEngine;
using ELLEDEX.Rive;

public class SceneManagerLoader : Singleton<SceneManagerLoader>
{
	protected override void Awake()
	{
		Init();
		base.Awake();
		ScenesManager.LoadedFromManagerScene = false;
		ScenesManager.LoadCCScenesManagerScene(true);
	}
}
