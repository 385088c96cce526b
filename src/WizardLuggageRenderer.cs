/*
 * Forces every mesh and skinned mesh renderer under this object, inactive children included, to be
 * enabled and to cast and receive shadows. For plain mesh renderers it also logs each material's
 * shader and render queue.
 */
using UnityEngine;

namespace WizardsLuggage
{
    public class WizardLuggageRenderer : MonoBehaviour
    {
        private void Awake()
        {
            ApplyRendering();
        }

        /// <summary>
        /// Repeats the same pass at Start. The pass only writes fixed values, so running it twice
        /// gives the same result.
        /// </summary>
        private void Start()
        {
            ApplyRendering();
        }

        public void ApplyRendering()
        {
            // The true argument also returns renderers on inactive children, so they are prepared
            // before they become visible.
            MeshRenderer[] meshRenderers =
                GetComponentsInChildren<MeshRenderer>(true);

            foreach (MeshRenderer renderer in meshRenderers)
            {
                if (renderer == null)
                    continue;

                renderer.enabled = true;
                renderer.shadowCastingMode =
                    UnityEngine.Rendering.ShadowCastingMode.On;

                renderer.receiveShadows = true;
                renderer.forceRenderingOff = false;

                // Shared materials are only read here for the log line below and are never
                // modified.
                Material[] materials = renderer.sharedMaterials;

                foreach (Material mat in materials)
                {
                    if (mat == null)
                        continue;

                    Debug.Log(
                        $"[Wizard Luggage Renderer] " +
                        $"{renderer.name} | " +
                        $"Material: {mat.name} | " +
                        $"Shader: {(mat.shader != null ? mat.shader.name : "NULL")} | " +
                        $"Queue: {mat.renderQueue}"
                    );
                }
            }

            // Skinned renderers get the same settings but no material logging.
            SkinnedMeshRenderer[] skinnedRenderers =
                GetComponentsInChildren<SkinnedMeshRenderer>(true);

            foreach (SkinnedMeshRenderer renderer in skinnedRenderers)
            {
                if (renderer == null)
                    continue;

                renderer.enabled = true;
                renderer.shadowCastingMode =
                    UnityEngine.Rendering.ShadowCastingMode.On;

                renderer.receiveShadows = true;
                renderer.forceRenderingOff = false;
            }

            Debug.Log(
                "[Wizard Luggage Renderer] Rendering settings applied."
            );
        }
    }
}
