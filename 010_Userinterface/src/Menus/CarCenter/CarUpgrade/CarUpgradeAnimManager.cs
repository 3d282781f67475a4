/*
 * Creates CarUpgradeTrail animations as children of this container and places each one before
 * handing it its destination, target position, callback and delay. A trail goes either at
 * coordinates the caller gives or at a default spot near the centre of the local viewport.
 * KillAnim clears every running trail at once by removing all children.
 */
using System;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;

namespace UserInterface.Menus.CarCenter.CarUpgrade
{
    public class CarUpgradeAnimManager : ContainerControl
    {
        public CarUpgradeAnimManager()
        {
        }

        public void SendTrail(
            CarUpgradeTrail.Destination destination,
            Vector2 position,
            Action<CarUpgradeTrail.Destination> action,
            int delay,
            float xPos = -1,
            float yPos = -1,
            bool doReverse = true)
        {
            Rectangle bounds = LocalViewport;
            var trail = new CarUpgradeTrail();

            AddChild(trail);

            // The -1 defaults mean "not given", and both coordinates must be given. If either one
            // is missing, both are ignored and the default spot is used.
            if (xPos != -1 && yPos != -1)
            {
                trail.X = xPos;
                trail.Y = yPos;
            }
            else
            {
                trail.X = bounds.X + bounds.Width * 0.5f;
                trail.Y = bounds.Y + bounds.Height * 0.5f + 100;

                // Pr trails start 100 above the viewport centre; every other destination starts
                // 100 below it.
                if (destination == CarUpgradeTrail.Destination.Pr)
                {
                    trail.Y = bounds.Y + bounds.Height * 0.5f - 100;
                }
            }

            trail.SetContent(destination, position, action, delay, doReverse);
        }

        public void KillAnim()
        {
            RemoveAllChildren();
        }
    }
}
