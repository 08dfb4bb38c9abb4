/*
 * Makes this rigidbody follow a controller transform, copying rotation every frame but position
 * only while untouched. While a collision persists, the controller's FixedJoint connects to this
 * body; on exit it is released.
 */
using UnityEngine;

public class HandJointBehavior : MonoBehaviour {
    [SerializeField] private Transform _controller;
    
    private bool _isTouch = false;
    
    private Rigidbody _rigidbody;
    private FixedJoint _joint;

    private void Start() {
        _rigidbody = GetComponent<Rigidbody>();
        // The FixedJoint is taken from the controller object, not from this one.
        _joint = _controller.GetComponent<FixedJoint>();
    }

    private void Update() {
        transform.rotation = _controller.rotation;
        if (!_isTouch) {
            transform.position = _controller.position;
        }
    }

    void OnCollisionStay(Collision other) {
        _isTouch = true;
        _joint.connectedBody = _rigidbody;
    }

    void OnCollisionExit(Collision other) {
        _isTouch = false;
        _joint.connectedBody = null;
    }

}
