/*
 * Runs a scene-based state machine. StartTransition finds a transition in statesFlow, plays an
 * optional out effect, loads or reuses the target scene, then plays an optional in effect before
 * making the target state current. Update advances whichever effect is playing from elapsedTime,
 * and the coroutines wait on isPlayingOutEffect so the scene switch happens only after the out
 * effect ends. inProgressTransition and the two flags are the shared state, and a new transition
 * is refused while any of them is set. Effects and states are found by GameObject name.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

/// <summary>
/// Tells an effect whether it is starting as the out (leaving) or in (entering) half of a
/// transition.
/// </summary>
public enum TransitionEffectType
{
    InTransition,
    OutTransition
}

public class TALRORA_StatesManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first manager to wake; states call StartTransition through it.
    /// </summary>
    static public TALRORA_StatesManager instance = null;

    public TALRORA_StateFlow statesFlow;
    /// <summary>
    /// Index into statesFlow.states. It stays -1 until Start, and transitions are only accepted
    /// when their fromState equals it.
    /// </summary>
    public int currentStateIndex = -1;
    public TALRORA_State currentState;

    /// <summary>
    /// Seconds since the current effect started; reset to zero at each effect start and end.
    /// </summary>
    float elapsedTime = 0;

    bool isPlayingOutEffect = false;
    bool isPlayingInEffect = false;

    /// <summary>
    /// Holds everything about the one transition being run; created in StartTransition and set back
    /// to null in InEffectEnded.
    /// </summary>
    protected class InProgressTransition
    {
        public SerializableTransition serializableTransition;
        public TALRORA_TransitionParameters transitionParameters;

        public TALRORA_Transition outEffect;
        public TALRORA_Transition inEffect;

        public TALRORA_State nextState;

        public SerializableState toState;
        public SerializableState fromState;
    }

    protected InProgressTransition inProgressTransition;

    public bool IsTransitioning
    {
        get
        {
            return isPlayingInEffect || isPlayingOutEffect;
        }
    }

    void Awake()
    {
        print("STATE MANAGER AWAKE!");
        if (instance == null)
        {
            instance = this;
            // Keeps the manager alive across the Single-mode scene loads it performs.
            DontDestroyOnLoad(gameObject);
        }
    }

    void Start()
    {
        // Loads the first state's scene synchronously; Start sets only the index, not
        // currentState.
        SerializableState firstState = statesFlow.states[statesFlow.firstScene];
        currentStateIndex = statesFlow.firstScene;
        SceneManager.LoadScene(firstState.Path);
    }

    void Update()
    {
        if (isPlayingOutEffect)
        {
            // Time is read before deltaTime is added, so the first call gets 0. For example,
            // outTransitionTime 2 and elapsed 1 give 0.5. The frame where the ratio reaches 1 or
            // more still updates the effect, then ends it.
            float normalizedTime = elapsedTime / inProgressTransition.serializableTransition.outTransitionTime;
            inProgressTransition.outEffect.UpdateTransition(normalizedTime);

            elapsedTime = elapsedTime + Time.deltaTime;

            if (normalizedTime >= 1.0f)
            {
                OutEffectEnded();
            }
        }
        else if (isPlayingInEffect)
        {
            float normalizedTime = elapsedTime / inProgressTransition.serializableTransition.inTransitionTime;
            inProgressTransition.inEffect.UpdateTransition(normalizedTime);

            elapsedTime = elapsedTime + Time.deltaTime;

            if (normalizedTime >= 1.0f)
            {
                InEffectEnded();
            }
        }
    }

    void OutEffectEnded()
    {
        if (inProgressTransition.outEffect != null)
        {
            inProgressTransition.outEffect.OnEndTransition();
        }

        // The leaving state is located by its configured name and told which state index comes
        // next.
        TALRORA_State exitingState = GameObject.Find(statesFlow.states[inProgressTransition.serializableTransition.fromState].Name).GetComponent<TALRORA_State>();
        exitingState.OnExitState(inProgressTransition.serializableTransition.toState);

        elapsedTime = 0;
        // Clearing this flag releases the coroutine waiting on the out effect.
        isPlayingOutEffect = false;
    }

    void InEffectEnded()
    {
        if (inProgressTransition.inEffect != null)
        {
            inProgressTransition.inEffect.OnEndTransition();
        }

        // Only here does the target become current, so the new state can start its own transitions
        // after this.
        currentStateIndex = inProgressTransition.serializableTransition.toState;
        currentState = inProgressTransition.nextState;
        currentState.OnActiveState();

        elapsedTime = 0;
        isPlayingInEffect = false;

        inProgressTransition = null;
    }

    void StartInEffect()
    {
        // Optionally deactivates the leaving state's object, found by name, before the new one
        // appears.
        if (inProgressTransition.serializableTransition.disableStartingState)
        {
            GameObject stateGO = GameObject.Find(statesFlow.states[inProgressTransition.serializableTransition.fromState].Name);
            if (stateGO != null)
            {
                stateGO.SetActive(false);
            }           
        }

        SerializableState toState = statesFlow.states[inProgressTransition.serializableTransition.toState];
        Scene sceneToActive = SceneManager.GetSceneByName(toState.Path);

        // The target state is the root object of the target scene whose name matches. It is
        // activated and gets OnEnterState with the caller's parameters before its in effect
        // starts.
        GameObject[] rootObjs = sceneToActive.GetRootGameObjects();
        for (int i = 0; i < rootObjs.Length; ++i)
        {
            if (rootObjs[i].name == toState.Name)
            {
                rootObjs[i].SetActive(true);
                inProgressTransition.nextState = rootObjs[i].GetComponent<TALRORA_State>();
                inProgressTransition.nextState.OnEnterState(inProgressTransition.transitionParameters);

                break;

            }
        }

        // With no effect object of that name, the transition finishes in this same call.
        GameObject inEffectGO = GameObject.Find(inProgressTransition.serializableTransition.inTransitionEffect);
        if (inEffectGO != null)
        {
            inProgressTransition.inEffect = inEffectGO.GetComponent<TALRORA_Transition>();
            elapsedTime = 0;
            inProgressTransition.inEffect.OnStartTransition(inProgressTransition.serializableTransition, TransitionEffectType.InTransition);
            isPlayingInEffect = true;
        }
        else
        {
            InEffectEnded();
        }
    }

    public void StartTransition(string transitionName, TALRORA_TransitionParameters parameters = null)
    {
        // Linear search: the first transition with that name wins, and an unknown name does
        // nothing.
        for (int i = 0; i < statesFlow.transitions.Count; ++i)
        {
            SerializableTransition transition = statesFlow.transitions[i];
            if (transition.Name == transitionName)
            {
                StartTransition(transition, parameters);
                return;
            }
        }
    }

    public void StartTransition(int transitionIndex, TALRORA_TransitionParameters parameters = null)
    {
        SerializableTransition transition = statesFlow.transitions[transitionIndex];
        StartTransition(transition, parameters);
    }

    private void StartTransition(SerializableTransition transition, TALRORA_TransitionParameters parameters = null)
    {
        // Refuses to start a transition while another is still running.
        if (isPlayingOutEffect || isPlayingInEffect || inProgressTransition != null)
        {
            print("Transizione in corso");
            return;
        }
        SerializableState toState = statesFlow.states[transition.toState];
        // A transition whose fromState isn't the current state is ignored.
        if (transition.fromState != currentStateIndex)
        {
            return;
        }
        
        inProgressTransition = new InProgressTransition();
        inProgressTransition.serializableTransition = transition;
        inProgressTransition.transitionParameters = parameters;

        GameObject outEffectGO = GameObject.Find(inProgressTransition.serializableTransition.outTransitionEffect);
        if (outEffectGO != null)
        {
            inProgressTransition.outEffect = outEffectGO.GetComponent<TALRORA_Transition>();
            elapsedTime = 0;
            inProgressTransition.outEffect.OnStartTransition(inProgressTransition.serializableTransition, TransitionEffectType.OutTransition);
            isPlayingOutEffect = true;
        }
        else
        {
            // With no out effect, the leaving state exits at once and the flag stays false, so the
            // coroutines below don't wait on it.
            OutEffectEnded();
        }
        // la scena viene caricata gia' nascosta, quindi non ci sono trabalzi di frame se c'e' gia'.

        if (!SceneManager.GetSceneByName(toState.Path).IsValid())
        {
            StartCoroutine(LoadScene(toState.Path));
        }
        else
        {
            StartCoroutine(WaitForOutEffectEnded());
        }
    }

    IEnumerator LoadScene(string path)
    {
        AsyncOperation op = SceneManager.LoadSceneAsync(path, LoadSceneMode.Single);
        // Holding activation keeps progress at 0.9 until it is released, so this loop forwards
        // progress up to that point.
        op.allowSceneActivation = false;

        while (op.progress < 0.9f)
        {
            if (inProgressTransition.outEffect != null)
            {
                inProgressTransition.outEffect.OnLoadingProgress(op.progress);
            }
            yield return null;
        }

        // The new scene activates only after the out effect has finished.
        while (isPlayingOutEffect)
        {
            yield return new WaitForEndOfFrame();
        }

        if (inProgressTransition.outEffect != null)
        {
            inProgressTransition.outEffect.OnLoadingComplete();
        }
        op.allowSceneActivation = true;

        // StartInEffect needs the scene's root objects, so it waits until loading is done.
        while (!op.isDone)
        {
            yield return null;
        }

        StartInEffect();
    }

    /// <summary>
    /// Used when the target scene is already loaded.
    /// </summary>
    IEnumerator WaitForOutEffectEnded()
    {
        while (isPlayingOutEffect)
        {
            yield return new WaitForEndOfFrame();
        }

        StartInEffect();
    }
}
