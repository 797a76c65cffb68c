/*
 * Small extension helpers for transform arrays, vectors and cameras.
 */
using UnityEngine;

namespace ProGrids
{
    public static class PGExtensions
    {
        public static bool Contains(this Transform[] t_arr, Transform t)
        {
            for( int i = 0; i < t_arr.Length; i++ )
                if(t_arr[i] == t)
                    return true;

            return false;
        }

        public static float Sum(this Vector3 v)
        {
            // Adds the x, y and z components.
            return v[0] + v[1] + v[2];
        }

        public static bool InFrustum(this Camera cam, Vector3 point)
        {
            var vcPoint = cam.WorldToViewportPoint(point);

            // Checks that viewport x and y lie within 0 to 1 and that z is not negative, meaning
            // the point is in front of the camera. The far plane is not checked.
            return  vcPoint.x >= 0f &&
                    vcPoint.x <= 1f &&
                    vcPoint.y >= 0f &&
                    vcPoint.y <= 1f &&
                    vcPoint.z >= 0f;
        }
    }
}
