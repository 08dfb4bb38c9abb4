/*
 * Runs a list of steps as a coroutine, invoking each step's OnExecute and then waiting its
 * DelayAfter before the next step. Calling Execute while a sequence is running stops it and starts
 * the interrupt list instead. Calling it again during the interrupt restarts the interrupt list.
 * Disabling the object stops whatever is running and clears the busy flag.
 */
using System.Collections;
using System.Collections.Generic; 
using UnityEngine;

public class SequentialEventExecutor : MonoBehaviour
{
    [Header("Main Sequence")]
    [SerializeField]
    private List<EventStep> _mainSteps = new List<EventStep>();

    [Header("Interrupt Sequence")]
    [SerializeField] 
    private List<EventStep> _interruptSteps = new List<EventStep>();

    private Coroutine _activeCoroutine;
    private bool _isProcessing;

    public void Execute()
    {
        if (_isProcessing)
        {
            StopActiveSequence();
            _activeCoroutine = StartCoroutine(ProcessSequenceRoutine(_interruptSteps));
            return;
        }

        _activeCoroutine = StartCoroutine(ProcessSequenceRoutine(_mainSteps));
    }

    private IEnumerator ProcessSequenceRoutine(List<EventStep> steps) 
    {
        _isProcessing = true;
        
        for (int i = 0; i < steps.Count; i++)
        {
            steps[i].OnExecute?.Invoke();
            
            // Delays at or below Mathf.Epsilon count as none, so consecutive zero-delay steps run
            // in the same frame.
            if (steps[i].DelayAfter > Mathf.Epsilon)
            {
                // WaitForSeconds uses scaled time, so a timeScale of 0 holds the sequence at this
                // step.
                yield return new WaitForSeconds(steps[i].DelayAfter);
            }
        }

        _isProcessing = false;
        _activeCoroutine = null;
    }

    private void StopActiveSequence()
    {
        if (_activeCoroutine != null)
        {
            StopCoroutine(_activeCoroutine);
            _activeCoroutine = null;
        }
    }

    private void OnDisable()
    {
        StopActiveSequence();
        _isProcessing = false;
    }
}
