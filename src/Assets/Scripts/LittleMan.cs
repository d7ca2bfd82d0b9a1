/*
 * Builds a single crew member: Init instantiates the body prefab under this object,
 * AddRandomCustomizazion paints one random texture over all its renderers, and each Play method
 * arms a short random delay before cross-fading the Animator to a named state, so members of a
 * crew do not move in lockstep. Init must run before the other calls, since it sets instance and
 * animator.
 */
using UnityEngine;

public class LittleMan : MonoBehaviour
{
  public class AnimationTimer
  {
    public string trigger;
    public Timer timer = new Timer();
  }

  public GameObject bodyPrefab;
  public GameObject[] customizazions;
  public Texture[] textures;

  private Animator animator;
  private GameObject instance;

  private AnimationTimer animationTimer = new AnimationTimer();

  public void Init()
  {
    instance = Instantiate(bodyPrefab, Vector3.zero, Quaternion.identity);
    instance.transform.SetParent(transform);
    animator = instance.GetComponent<Animator>();
  }

  public void AddRandomCustomizazion()
  {
    // The integer overload of Random.Range excludes the upper bound, so any index from 0 to
    // Length-1 can be picked.
    Texture tex = textures[Random.Range(0, textures.Length)];
    SetTextureMaterial(instance.transform, tex);
  }

  /// <summary>
  /// Walks the hierarchy depth-first, setting the texture on every material of every renderer found
  /// below t.
  /// </summary>
  private void SetTextureMaterial(Transform t, Texture tex)
  {
    Renderer r = t.gameObject.GetComponent<Renderer>();
    if (r)
    {
      Material[] materials = r.materials;
      foreach(Material m in materials)
      {
        m.mainTexture = tex;
      }
    }

    foreach(Transform child in t)
    {
      SetTextureMaterial(child, tex);
    }
  }

  public void PlaceInGame(Transform parent, Vector3 p, Quaternion rot)
  {
    transform.SetParent(parent);
    transform.localPosition = p;
    transform.localRotation = rot;
  }

  public void PlayIdle()
  {
    animationTimer.timer.Start(Random.Range(0f, 0.75f), Timer.Type.NORMAL);
    animationTimer.trigger = "Idle";
  }

  public void PlayPanic()
  {
    animationTimer.timer.Start(Random.Range(0f, 0.75f), Timer.Type.NORMAL);
    animationTimer.trigger = "Panic";
  }

  public void PlayCheers()
  {
    animationTimer.timer.Start(Random.Range(0f, 0.75f), Timer.Type.NORMAL);
    animationTimer.trigger = "Cheers";
  }

  public void PlayDisappointment()
  {
    // Disappointment uses a shorter spread of delays, up to 0.35 s instead of 0.75 s.
    animationTimer.timer.Start(Random.Range(0f, 0.35f), Timer.Type.NORMAL);
    animationTimer.trigger = "Disappointment";
  }

  void Update()
  {
    // Once the timer reports it has run out, cross-fades over 0.2 s to the state named by trigger;
    // a Play call made before that re-arms the timer and replaces the pending trigger.
    if (animationTimer.timer.Update(-1f))
    {
      animator.CrossFade(animationTimer.trigger, 0.2f);
    }
  }
}
