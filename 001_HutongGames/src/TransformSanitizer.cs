/*
 * Empty component flagged to run in edit mode; it defines no members.
 */
using UnityEngine;

[ExecuteInEditMode]
public class TransformSanitizer : MonoBehaviour
{
}
