using System.Collections.Generic;
using UnityEngine;
using ELLEDEX;

namespace CR.Managers {
    /// <summary>
    /// A simple manager to stop/resume all colliders in a scene, blocking/disabling/resuming the user's main touch events. General use.
    /// </summary>

    public class BlockingCanvasRoadworksManager : Singleton<BlockingCanvasRoadworksManager> {
        /// <summary>
        /// The scene-wide block, checked before any panel; each scene load sets it back to true
        /// through AllowColliders.
        /// </summary>
        public bool allowSceneColliders = true; // When false, this is the general block of all colliders in a scene, declared by a 2D canvas (UI)

        public List<CanvasGroup> uiPanels = new List<CanvasGroup>(); // Add any UI panel you need block. OBS: Remember to RemovePanel!
        public List<Collider2D> colsToBlock = new List<Collider2D>(); // Add any collider you need block. OBS: Remember to RemoveCol!
        private static List<CanvasGroup> pendingPanels = new List<CanvasGroup>(); // Panels added before init and not yet removed

        private void Start() {
            // Subscribed in Start and removed in OnDestroy, so a destroyed manager gets no
            // scene-load callbacks.
            CCScenesManager.AfterSceneLoad += AllowColliders;
        }

        private void OnDestroy() {
            CCScenesManager.AfterSceneLoad -= AllowColliders;
        }

        public void AllowColliders() { // Allow any collider inside any scene
            allowSceneColliders = true;
        }

        public void BlockColliders() { // Block any collider inside any scene
            allowSceneColliders = false;
        }

        public static bool ColliderIsAllowed() { // Manager which returns true when the collider is allow in the context
            if (Singleton<BlockingCanvasRoadworksManager>.Instance == null) {
                // With no manager, input is always allowed.
                return true;
            }

            if (!Singleton<BlockingCanvasRoadworksManager>.Instance.allowSceneColliders) { // This is the block of the scene; it is not relative to the manager itself
                return false;
            }

            for (int i = 0; i < Singleton<BlockingCanvasRoadworksManager>.Instance.uiPanels.Count; i++) {
                // Any registered panel that is active in the hierarchy blocks input; destroyed
                // entries are skipped but stay in the list until removed.
                if (Singleton<BlockingCanvasRoadworksManager>.Instance.uiPanels[i] != null && Singleton<BlockingCanvasRoadworksManager>.Instance.uiPanels[i].gameObject.activeInHierarchy) { // A registered panel is on in the scene
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Colliders are collected here but ColliderIsAllowed never reads this list.
        /// </summary>
        public static void AddColToBlock(Collider2D col) {
            if (Singleton<BlockingCanvasRoadworksManager>.Instance != null) {
                Singleton<BlockingCanvasRoadworksManager>.Instance.colsToBlock.Add(col);
            } else {
                // Before the singleton exists the add waits for its init event; a removal in that
                // time finds no instance and does nothing, so the queued add still happens later.
                Singleton<BlockingCanvasRoadworksManager>.OnInitializedSingleton += () => {
                    Singleton<BlockingCanvasRoadworksManager>.Instance.colsToBlock.Add(col);
                };
            }
        }

        /// <summary>
        /// List.Remove drops only the first copy; adding the same collider twice needs two
        /// removals.
        /// </summary>
        public static void RemoveColToBlock(Collider2D col) {
            if (Singleton<BlockingCanvasRoadworksManager>.Instance != null) {
                Singleton<BlockingCanvasRoadworksManager>.Instance.colsToBlock.Remove(col);
            }
        }

        public static void AddPanel(CanvasGroup canvasGroup) {
            if (Singleton<BlockingCanvasRoadworksManager>.Instance != null) {
                Singleton<BlockingCanvasRoadworksManager>.Instance.uiPanels.Add(canvasGroup);
            } else {
                // A panel added before init is put in once the singleton is ready, unless it was
                // removed in the meantime.
                pendingPanels.Add(canvasGroup);
                Singleton<BlockingCanvasRoadworksManager>.OnInitializedSingleton += () => {
                    if (pendingPanels.Remove(canvasGroup)) {
                        Singleton<BlockingCanvasRoadworksManager>.Instance.uiPanels.Add(canvasGroup);
                    }
                };
            }
        }

        public static void RemovePanel(CanvasGroup canvasGroup) {
            if (Singleton<BlockingCanvasRoadworksManager>.Instance != null) {
                // Removes one copy only; a panel added twice keeps blocking until it is removed
                // twice.
                Singleton<BlockingCanvasRoadworksManager>.Instance.uiPanels.Remove(canvasGroup);
            } else {
                pendingPanels.Remove(canvasGroup);
            }
        }
    }
}
