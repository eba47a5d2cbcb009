/*
 * Declares two event handler delegate types that take a sender and EventArgs.
 */
using System;

namespace SMS500Communication
{ 
    public delegate void CommsResultHandler(object sender, EventArgs e);
    public delegate void ChangedTaskStateHandler(object sender, EventArgs e);
}
