using UnityEngine;
using DG.Tweening;

namespace Match3 {
    /// <summary>
    /// One gem on the board. Its indices are the cell the grid holds it in; MoveTo tweens it and
    /// takes new indices only when asked, so a swap that will not match can move back to the
    /// indices it kept. Dragging from a piece onto a neighbouring cell asks the grid to swap them.
    /// </summary>
    public class Match3Piece : MonoBehaviour {
        public int pieceType;
        public int xIndex;
        public int yIndex;
        public float moveDuration = 0.25f;

        [Header("Destroy FX")]
        public ParticleSystem popParticlesPrefab;
        public AudioClip destroyClip;
        [Tooltip("Seconds after the last particle dies before the pop particles are destroyed.")]
        public float popDestroyPaddingSeconds = 0.25f;

        private Match3Grid grid;
        private bool dragging;

        public void Init(int x, int y, int type, Match3Grid owner) {
            xIndex = x;
            yIndex = y;
            pieceType = type;
            grid = owner;
        }

        public void MoveTo(int x, int y, Vector3 target, bool updateIndices) {
            if (updateIndices) {
                xIndex = x;
                yIndex = y;
            }
            // A new move replaces one in flight, so the piece always ends on the latest target.
            transform.DOKill();
            transform.DOMove(target, moveDuration).SetEase(Ease.OutQuad);
        }

        /// <summary>
        /// particleScale and volume come from the grid's combo juice: the pop particles are scaled
        /// by particleScale and the destroy clip plays at volume.
        /// </summary>
        public void DestroyPiece(float particleScale, float volume) {
            if (popParticlesPrefab != null) {
                ParticleSystem pop = Instantiate(popParticlesPrefab, transform.position, Quaternion.identity);
                pop.transform.localScale = popParticlesPrefab.transform.localScale * particleScale;
                pop.Play();
                Destroy(pop.gameObject, Match3ComboJuiceParticles.AutoDestroyDelay(pop, popDestroyPaddingSeconds));
            }
            if (destroyClip != null)
                AudioSource.PlayClipAtPoint(destroyClip, transform.position, volume);

            transform.DOKill();
            Destroy(gameObject);
        }

        private void OnMouseDown() {
            dragging = grid != null;
        }

        /// <summary>
        /// Unity sends the release to the piece that was pressed, so the cell under the pointer is
        /// worked out from the grid's layout. Only a release on one of the four neighbouring cells
        /// swaps; anything else, or a release while the grid resolves, does nothing.
        /// </summary>
        private void OnMouseUp() {
            if (!dragging) return;
            dragging = false;
            if (grid.IsResolving()) return;

            Camera cam = Camera.main;
            if (cam == null) return;
            float depth = cam.WorldToScreenPoint(transform.position).z;
            Vector3 pointer = Input.mousePosition;
            Vector3 world = cam.ScreenToWorldPoint(new Vector3(pointer.x, pointer.y, depth));
            Vector3 local = grid.gridOrigin != null ? grid.gridOrigin.InverseTransformPoint(world) : world;

            // Inverse of Match3Grid.GetWorldPosition.
            float totalWidth = (grid.width - 1) * grid.spacing;
            float totalHeight = (grid.height - 1) * grid.spacing;
            int x = Mathf.RoundToInt((local.x + totalWidth / 2f) / grid.spacing);
            int y = Mathf.RoundToInt((local.y + totalHeight / 2f) / grid.spacing);

            if (Mathf.Abs(x - xIndex) + Mathf.Abs(y - yIndex) != 1) return;
            if (x < 0 || y < 0 || x >= grid.width || y >= grid.height) return;
            grid.SwapPieces(xIndex, yIndex, x, y);
        }
    }
}
