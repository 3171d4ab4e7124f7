/*
 * Collects this object the first time the pointer comes within collectionRadius of its screen
 * position. On that touch it fires onTouch and plays the touch sound, then tweens the object to
 * collectionPoint. On arrival it fires onCollect, plays the collection sound, increments count and
 * hides the renderer. The containing Subscene supplies both the pointer position and the camera
 * used for projection.
 */
using UnityEngine;
using DG.Tweening;
using Pixelplacement;
using UnityAtoms;
using UnityAtoms.BaseAtoms;
using UnityEngine.Events;
using UnityEngine.Audio;
using torrirex.common;

public class Collectible : MonoBehaviour
{
    public Transform collectionPoint;
    public float collectionRadius = 1f;
    public float collectionDuration = .5f;
    public IntReference count;
    
    public AudioResource collectionSound;
    public AudioResource touchSound;

    public UnityEvent onTouch;
    public UnityEvent onCollect;

    Subscene microscene;
    bool touched = false;
    AudioSource audioSource;

    void OnEnable(){
        // Looked up again on each enable; Update uses it every frame.
        microscene = Subscene.FindContaining(gameObject);
        audioSource = GetComponent<AudioSource>();
    }

    void Update()
    {
        Vector2 pointer = microscene.GetPointerPixels();
        // Converting to Vector2 drops the depth, so only screen x and y are compared with the
        // pointer.
        Vector2 position = microscene.camera.WorldToScreenPoint(transform.position);

        if(!touched){
            if((pointer - position).magnitude <= collectionRadius){
                onTouch.Invoke();
                if(audioSource != null && touchSound != null) {
                    audioSource.resource = touchSound;
                    audioSource.Play();
                }
                // Set before the tween starts so later frames skip the check, which means the
                // collection runs once.
                touched = true;

                transform.DOMove(collectionPoint.position, collectionDuration).SetEase(Ease.InOutQuad).OnComplete(() => {
                    onCollect.Invoke();
                    if(audioSource != null && collectionSound != null) {
                        audioSource.resource = collectionSound;
                        audioSource.Play();
                    }

                    count.Value++;
                    // Only the renderer is hidden; the GameObject stays active.
                    GetComponent<Renderer>().enabled = false;
                });
            }
        }
    }
}
