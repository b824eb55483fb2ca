/*
 * Lets the user pick an E3Plane in the 3D view and passes each pick to a callback. Construction
 * shows an optional message and then sets a cross cursor and listens for mouse events. Dispose
 * restores the cursor and stops listening.
 */
using System;

namespace Flux
{
    class PickAPlane : IDisposable
    {
        
        Action<E3Plane, EMouse, Point3> mPicker;
        Hourglass mGlass;

        public PickAPlane(
                int message,
                Action<E3Plane, EMouse, Point3> picker)
        {
            mPicker = picker;
            if (message != 0)
                FX.Out(EOut.MessageLine, MiscExtensions.XL(message));
            // In tests a preset plane is delivered at once as a right click at the zero point; no
            // cursor is set, so Dispose does nothing.
            if(BA.Testing && Lux.TestPickObject is E3Plane plane)
            {
                Lux.TestPickObject = null;
                mPicker(plane, EMouse.RightClick, Point3.Zero);
                return;
            }
            mGlass = new Hourglass(System.Windows.Input.Cursors.Cross, System.Windows.Forms.Cursors.Cross);
            GLMouse.Register(OnPicking, EMouse.LeftClick | EMouse.Drag | EMouse.RightClick);
        }

        public void Dispose()
        {
            if (mGlass != null)
            {
                mGlass.Dispose();
                mGlass = null;
                GLMouse.Unregister(OnPicking);
            }
        }

        void OnPicking(EMouse em)
        {
            if (GLMouse.IsDragging)
                return;
            var pit = Lux.Pick();
            if (pit == null)
                return;
            if (pit.VModel.Obj is E3Plane e3p)
            {
                mPicker(e3p, em, pit.PtLocal);
                // A left click keeps picking; a drag or a right click ends the session.
                if (em == EMouse.Drag || em == EMouse.RightClick)
                    Dispose();
            }
            // Marked handled after any hit, even one that is not a plane.
            GLMouse.Handled = true;
        }
    }
}
