using UnityEngine;

public static class CameraExtension {
    /*
    ref: http://www.terathon.com/gdc07_lengyel.pdf 
    Equation 2
    */
    public static Matrix4x4 GetPerspectiveProjection(this Camera camera) {
        return camera.GetPerspectiveProjection(0, 0);
    }

    /* from: http://msdn.microsoft.com/en-us/library/windows/desktop/bb205350(v=vs.85).aspx
       "By default, the origin of the screen space coordinate system is the upper-left 
       corner of the viewport and the screen space coordinates are measured in units 
       of pixels with x increasing to the right and y increasing down. The minimum and 
       maximum depths are in the range [0.0, 1.0]."

       Thus, the negation of texelOffsetX and texelOffsetY are needed for reversing
       what has been set in HDAdditionalCameraData.taaJitter.
    */
    public static Matrix4x4 GetPerspectiveProjection(this Camera camera, float texelOffsetX, float texelOffsetY) {
        if (camera == null) return Matrix4x4.identity;
        // tangent is the half-height of the view at unit distance, for example 1 for a 90 degree
        // fieldOfView.
        float tangent = Mathf.Tan(0.5f * Mathf.Deg2Rad * camera.fieldOfView);
        // Half-width at unit distance. With aspect 16/9 and tangent 1 it is about 1.78.
        float height = tangent * camera.aspect;
        // Compute the per-pixel size (size/number of pixels)
        float pWidth = height / (0.5f * camera.pixelWidth); // (Half the screen width/ number of pixels)
        float pHeight = tangent / (0.5f * camera.pixelHeight); // (Half the screen height/ number of pixels)

        //But the given jitter is measured in [-0.5 to 0.5] pixels, so we need to convert the unit of the jitter
        float xJitter = pWidth * texelOffsetX; // x-axis is left to right
        float yJitter = pHeight * texelOffsetY; // y-axis is bottom to top
                                                // Compute the frustum corners at unit distance from the camera.
        float farplane = camera.farClipPlane;
        float near = camera.nearClipPlane;
        // Scaling by near moves the unit-distance frustum bounds onto the near plane, which the
        // matrix builder expects.
        float left = (xJitter - height) * near; // Left and right
        float right = (xJitter + height) * near;
        float down = (yJitter - tangent) * near; // Down and up
        float up = (yJitter + tangent) * near;
        return Matrix4x4Extension.GetPerspectiveProjection(left, right, down, up, near, farplane);
    }

    public static Vector4 GetPerspectiveProjectionCornerRay(this Camera camera) {
        return camera.GetPerspectiveProjectionCornerRay(0f, 0f);
    }
    /// <summary>
    /// Packs the unit-distance half extents and the jitter shift into x,y,z,w, with no near
    /// scaling. It returns zero for a null camera.
    /// </summary>
    public static Vector4 GetPerspectiveProjectionCornerRay(this Camera camera, float texelOffsetX, float texelOffsetY) {
        if (camera == null) return Vector4.zero;
        float tangent = Mathf.Tan(0.5f * Mathf.Deg2Rad * camera.fieldOfView);
        float height = tangent * camera.aspect;
        //But the given jitter is measured in [-0.5 to 0.5] pixels, so we need to convert the unit of the jitter
        float pWidth = height / (0.5f * camera.pixelWidth);
        float pHeight = tangent / (0.5f * camera.pixelHeight);
        float xJitter = pWidth * texelOffsetX;
        float yJitter = pHeight * texelOffsetY;

        return new Vector4(height, tangent, xJitter, yJitter);
    }
}
