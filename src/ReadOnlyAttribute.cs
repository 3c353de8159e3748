/*
 * Marker property attribute with no data, put on debug fields elsewhere.
 */
using UnityEngine;

public class ReadOnlyAttribute : PropertyAttribute
{

}
