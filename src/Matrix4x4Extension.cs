/*
 * Builds an OpenGL-style off-center perspective matrix from the frustum's near-plane bounds and
 * clip distances.
 */
using UnityEngine;

public static class Matrix4x4Extension {
    /// <summary>
    /// This function mimics GL.LoadProjectionMatrix(), which is more general than GL.SetProjectionMatrix.
    /// </summary>
    public static Matrix4x4 GetPerspectiveProjection(
        float left,
        float right,
        float bottom,
        float top,
        float near,
        float far
        ) {
        // x and y scale the near-plane rectangle to [-1, 1], and a and b shift it when off-center,
        // so a symmetric frustum with left = -right gives a = 0.
        float x = (2.0f * near) / (right - left);
        float y = (2.0f * near) / (top - bottom);
        float a = (right + left) / (right - left);
        float b = (top + bottom) / (top - bottom);
        // c and d map depth so that near goes to -1 and far goes to 1 after the divide.
        float c = -(far + near) / (far - near);
        float d = -(2.0f * far * near) / (far - near);
        // Row 3 copies -z into w, which produces the perspective divide.
        float e = -1.0f;
        Matrix4x4 m = new Matrix4x4();
        m[0, 0] = x;
        m[0, 1] = 0;
        m[0, 2] = a;
        m[0, 3] = 0;
        m[1, 0] = 0;
        m[1, 1] = y;
        m[1, 2] = b;
        m[1, 3] = 0;
        m[2, 0] = 0;
        m[2, 1] = 0;
        m[2, 2] = c;
        m[2, 3] = d;
        m[3, 0] = 0;
        m[3, 1] = 0;
        m[3, 2] = e;
        m[3, 3] = 0;
        return m;
    }
}
