/*
 * Builds a new Material from the stored shader with the decoded texture as its main texture; each
 * call creates a new Material and Texture2D.
 */
using UnityEngine;

namespace DRARITEC.Unity
{
    public class CompactMaterial : CompactTexture
    {
        [SerializeField]
        private Shader _shader;

        public Shader Shader
        {
            get { return _shader; }
            set { _shader = value; }
        }

        public Material LoadMaterial()
        {
            Material material = new Material(_shader);
            material.mainTexture = LoadTexture();

            return material;
        }
    }
}
