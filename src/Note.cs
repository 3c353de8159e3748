/*
 * Component that only stores a free-text note, added through the component menu.
 */
using UnityEngine;


[AddComponentMenu( "Note/Add Note") ]

public class Note : MonoBehaviour
{
    public string note = "Your note here!";
}
