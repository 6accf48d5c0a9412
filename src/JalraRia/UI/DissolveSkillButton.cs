/*
 * Plays a dissolve effect on a skill button. It assigns one of two dissolve materials, chosen by
 * side, to every child Image, including inactive ones. DOTween then moves that material's
 * "_Dissolve" float from 0 to 1 over the particle system's main duration. Icon and frame sprites
 * are set separately, and two context-menu entries activate the object and run each side.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace JalraRia.UI
{
    public class DissolveSkillButton : MonoBehaviour
    {
        [SerializeField]
        private Image buttonImage;

        [SerializeField]
        private Image buttonFrameImage;

        [SerializeField] 
        private Material dissolveMaterialLeft;
        
        [SerializeField] 
        private Material dissolveMaterialRight;

        private Material dissolveMaterial;

        [SerializeField]
        private ParticleSystem particleSystem;

        private Image[] images;

        private void Awake()
        {
            GetImages();
        }

        private Image[] GetImages()
        {
            // Passing true includes inactive children, and re-fetching on each animation also
            // picks up Images added after Awake.
            images = GetComponentsInChildren<Image>(true);
            return images;
        }

        public void SetSkillImage(Sprite sprite)
        {
            buttonImage.sprite = sprite;
        }
        
        public void SetSkillFrameImage(Sprite sprite)
        {
            buttonFrameImage.sprite = sprite;
        }

        public void StartDissolveAnimation(bool isLeft)
        {
            dissolveMaterial = isLeft == false ? dissolveMaterialRight : dissolveMaterialLeft;
            foreach (var image in GetImages())
            {
                // Every Image gets the same material object, so the single tween below drives all
                // of them at once.
                image.material = dissolveMaterial;
            }
            
            // Resetting to 0 makes each run start the tween from the same value, even after an
            // earlier run finished at 1.
            dissolveMaterial.SetFloat("_Dissolve",0);
            dissolveMaterial.DOFloat(1, "_Dissolve", particleSystem.main.duration);
        }

        [ContextMenu("Test animation - left")]
        public void TestAnimationLeft()
        {
            gameObject.SetActive(true);
            StartDissolveAnimation(true);
        }
        
        [ContextMenu("Test animation - right")]
        public void TestAnimationRight()
        {
            gameObject.SetActive(true);
            StartDissolveAnimation(false);
        }
    }
}
