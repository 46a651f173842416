/*
 * Declares a MonoBehaviour in the SVGImporter namespace with no members of its own.
 */
using UnityEngine;
using SVGImporter;

namespace SVGImporter
{
    public class SVGRenderer_ColorSubstitution : MonoBehaviour
    {

    }

}
