using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace ValtaRa.MenuSystem
{
    /// <summary>
    /// Keeps an ordered list of menu items and an index cursor that controller and keyboard input
    /// move between shown items.
    /// </summary>
    public class GUIMgrX
    {
        protected List<GUIObject> items = new List<GUIObject>();
        protected int index; // This is effectively a cursor for our menus to use
        protected SpriteFont font = AssetManager.GetFont("default");
        public bool HasFocus { get; set; }

        // Add Menu Item
        public virtual void AddGUIObject(GUIObject item)
        {
            items.Add(item);
        }

        // Get a menu item
        public virtual GUIObject GetGUIObject(int index)
        {
            return items[index];
        }

        // Open menu given by its index
        public void OpenDropMenu(int index)
        {
            items[index].Activated = true;
        }

        // Close menu given by index
        public void CloseDropMenu(int index)
        {
            items[index].Activated = false;
        }

        // Toggle if all submenu items are drawn centered
        public void SetDrawItemsCentered(bool value)
        {
            for (int i = 0; i < items.Count; i++)
            {
                items[i].DrawCentered = value;
            }
        }

        // Toggle if submenu items is drawn centered
        public void SetDrawItemCentered(int index, bool value)
        {
            items[index].DrawCentered = value;
        }

        // Toggle if submenu item is drawn centered
        public void SetDrawItemCentered(string name, bool value)
        {
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].Name == name)
                {
                    items[i].DrawCentered = value;
                }
            }
        }

        // return the index of the last item added
        public int GetLastItemIndex()
        {
            return items.Count - 1;
        }

        // get if an item is active
        public bool GetItemActive(int itemIndex)
        {
            return items[itemIndex].Active;
        }

        // set if an item is active
        public void SetItemActive(int itemIndex, bool value)
        {
            items[itemIndex].Active = value;
        }

        // get if an item is shown
        public bool GetItemShown(int itemIndex)
        {
            return (itemIndex < items.Count && items[itemIndex].Show);
        }

        // set if an item is shown
        public void SetItemShow(int itemIndex, bool value)
        {
            items[itemIndex].Show = value;
        }

        // get if item has focus
        public bool GetItemFocus(int itemIndex)
        {
            return items[itemIndex].HasFocus;
        }

        // set if item has focus
        public void SetItemFocus(int itemIndex, bool value)
        {
            // Only moves the cursor; passing false changes nothing, and HasFocus flags update on
            // the next input pass.
            if (value)
            {
                index = itemIndex;
            }
        }

        // get if item is activated
        public bool GetItemActivated(int itemIndex)
        {
            return items[itemIndex].Activated;
        }

        // set item activated
        public void SetItemActivated(int itemIndex, bool value)
        {
            items[itemIndex].Activated = value;
        }

        // toggle the value of whether an item is active
        public void ToggleItemActive(int itemIndex)
        {
            items[itemIndex].Active = !items[itemIndex].Active;
        }

        // toggle the value of whether an item is shown
        public void ToggleItemShow(int itemIndex)
        {
            items[itemIndex].Show = !items[itemIndex].Show;
        }

        // Set item's text
        public void SetItemLabel(int itemIndex, string label)
        {
            items[itemIndex].Label = label;
            items[itemIndex].ResizeToText();
        }

        // Find user input and send a command based on that input.
        // This is to be called before entering a drawing phase.
        // This does not necessarily have to be called every frame;
        // it should only be called when a user is actually looking
        // at the menu. This greatly saves CPU ticks
        public GUICommand GetCommandFromFocusedItem()
        {
            // Only the key or one gamepad's direction counts per call, and several pads pressing
            // opposite ways can cancel to zero.
            if (HasFocus)
            {
                // Check to see if user has moved up our down the menu mouse
                int direction = 0;

                #region keyboard
                if (Input.KeyPR(Keys.S) || Input.KeyPR(Keys.Down))
                {
                    direction++;
                }
                else if (Input.KeyPR(Keys.W) || Input.KeyPR(Keys.Up))
                {
                    direction--;
                }
                #endregion
                else
                {
                    #region dpad and analog sticks
                    for (int i = 0; i < 4; i++)
                    {
                        if (Input.ButtonRP(i, Buttons.DPadDown) || Input.LStickMenuDown(i))
                        {
                            direction++;
                        }
                        else if (Input.ButtonRP(i, Buttons.DPadUp) || Input.LStickMenuUp(i))
                        {
                            direction--;
                        }
                    }
                    #endregion
                }

                #region change focus if applicable
                if (direction != 0)
                {
                    // True means every item was tried and none is shown, so no item can take
                    // focus.
                    if (wrapIndex(direction))
                    {
                        return GUICommand.Null;
                    }
                }

                // Determine what item has focus; this will be
                // passed back so the calling object knows what
                // action to take on the menu
                foreach (GUIObject guiObject in items)
                {
                    guiObject.HasFocus = false;
                }
                items[index].HasFocus = true;
                #endregion

                #region check for command
                // The first pad, in index order, that pressed A decides the command and the buyer.
                for (int i = 0; i < 4; i++)
                {
                    if (Input.ButtonRP(i, Buttons.A))
                    {
                        // Confirm that this item is activated
                        items[index].Activated = true;

                        if (items[index].LeftClickCommand == GUICommand.BuyGame)
                        {
                            On_BuyButtonPressed(i);
                        }
                        // If the item has a command, send the command to
                        // the appropriate object.
                        return items[index].LeftClickCommand;
                    }
                    else if (Input.ButtonRP(i, Buttons.B))
                    {
                        if (items[index].Activated)
                        {
                            items[index].Activated = false;
                        }
                    }
                }
                #endregion
            }	// end if HasFocus

            return GUICommand.Null;
        }

        // Draw the menu
        public virtual void DrawItems()
        {
            foreach (GUIObject itemToDraw in items)
            {
                if (itemToDraw.Show)
                {
                    itemToDraw.Draw();
                }
            }
        }

        public virtual void DrawItems(Rectangle boundary)
        {
            foreach (GUIObject itemToDraw in items)
            {
                if (itemToDraw.Show)
                {
                    itemToDraw.X = boundary.X;
                    itemToDraw.Draw();
                }
            }
        }

        // helper funciton which returns true is looped through items without finding one to focus on
        private bool wrapIndex(int direction)
        {
            int count = 0;
            do
            {
                index += direction;
                // Wraps only by landing exactly one past either end, so it assumes steps of one.
                if (index < 0)
                {
                    index = items.Count - 1;
                }
                else if (index == items.Count)
                {
                    index = 0;
                }
                count++;

                if (count >= items.Count)
                {
                    return true;
                }
            } while (!items[index].Show);
            return false;
        }

        // if the user is not signed in or signed in to live, show a window which tells them why they can't buy the game
        protected internal void On_BuyButtonPressed(int playerIndex)
        {
            if (Input.SignedInPlayers[playerIndex] && Gamer.SignedInGamers[playerIndex].IsSignedInToLive)
            {
                if (!Guide.IsVisible && Gamer.SignedInGamers[playerIndex].IsSignedInToLive && !Gamer.SignedInGamers[playerIndex].IsGuest)
                {
                    Guide.ShowMarketplace((PlayerIndex)playerIndex);
                }
            }
            else
            {
                MessageSys.Show = true;
            }
        }
    }
}
