/*
 * A Windows Forms user control that hosts a virtual console engine and relays its mouse and focus
 * input back to the form as events. Configure must come before Init: Configure stores the VEC_Init
 * settings, and Init builds a ViewInputHandler, links it to this control, passes it the license,
 * binds it with a page count and installs mouse input. From then on WndProc passes every window
 * message to the engine's CtrlConsole. Paint-related messages, the WM_USER range and any ids added
 * through MsgAddIsolate are answered with the engine's result instead of reaching the base
 * handler.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Garlelio;
using System.Collections.Generic;

namespace Garlelio
{
    // évenement l'ors de la detection d'un clique pour la souris
    public delegate void VECMouseEventHandler1(Object sender, int page, Point petrue, Point pepos);

    // -> appelé lors de l'initialisation du control VEC
    public delegate void VECEventHandler(Object sender);

    public class VEC_ViewCtrl : System.Windows.Forms.UserControl
    {
        // configurator du systeme d'initialisation
        private VEC_Init _init = null;

        // Main object
        private ViewInputHandler _runtime = null;

        // -> appelé lors de l'initialisation du control VEC
        public event VECEventHandler OnVECInited;

        public event VECEventHandler OnVECRequestKillFocus;
        /// <summary>
        /// Adding appends without a duplicate check, but removing deletes only the first match, so
        /// an id added twice stays isolated until it is removed twice. Ids from 0x400 to 0x800 stay
        /// isolated whatever this list holds.
        /// </summary>
        public void MsgAddIsolate(int msg, bool added)
        {
            if (added == false)
            {
                int index = msgisolate.IndexOf(msg);
                if (index != -1)
                {
                    msgisolate.RemoveAt(index);
                }
            }
            else
            {
                msgisolate.Add(msg);
            }
        }

        // evenement !-> click gauche
        public event VECMouseEventHandler1 OnVECMouseLButtonDown;
        // evenement !-> click droit
        public event VECMouseEventHandler1 OnVECMouseRButtonDown;
        // evenement !-> relachement bouton gauche
        public event VECMouseEventHandler1 OnVECMouseLButtonUp;
        // evenement !-> relachement bouton droite
        public event VECMouseEventHandler1 OnVECMouseRButtonUp;
        // evenement !-> deplacement souris
        public event VECMouseEventHandler1 OnVECMouseMove;

        /// <summary>
        /// Only stores the settings and checks nothing; Init is what fails when this was never
        /// called.
        /// </summary>
        public void Configure(VEC_Init vi)
        {
            _init = vi;
        }
        /// <summary>
        /// Throws VEC_Exception when Configure was not called first. Each successful call builds a
        /// new handler and replaces the one held in _runtime.
        /// </summary>
        public void Init(int nbpage)
        {
            if (_init != null)
            {
                _runtime = new ViewInputHandler();
                // The back-reference is set before the engine is bound to the control, because
                // Trigger_Input1 calls into view for every mouse input.
                _runtime.view=this;
                _runtime.License = _init.License;
                _runtime.SetCtrl(this, nbpage);
                _runtime.RefCtrlForView();
                _runtime.InstallMouseInput(true);
                // Raised last, after mouse input is installed, so handlers can already use
                // runtime.
                if (OnVECInited != null) OnVECInited(this);
            }
            else
            {
                throw new VEC_Exception("You should call method VEC_ViewCtrl::configure");
            }
        }
        /// <summary>
        /// Null until Init has succeeded.
        /// </summary>
        public VEC_Control runtime
        {
            get
            {
                return _runtime;
            }
        }

        /// <summary>
        /// Message ids whose result comes from the engine alone; the constructor seeds it with the
        /// three paint-related ids.
        /// </summary>
        private List<Int32> msgisolate = new List<Int32>();

        /// <summary>
        /// Every message reaches the console engine first, even ones later passed on to the base
        /// handler, so the engine sees the whole stream once _runtime exists.
        /// </summary>
        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            if (_runtime != null)
            {
                IntPtr wParam = m.WParam;
                IntPtr lParam = m.LParam;
                int msgt = m.Msg;
                // The engine is called before the isolation test, so isolation only decides
                // whether the base handler also sees the message.
                int res = _runtime.CtrlConsole(msgt, wParam, lParam);

                
                // Example: 0x401 is isolated through the WM_USER range check, while 0x801 is
                // isolated only if it was added to msgisolate.
                bool isolate = (msgisolate.IndexOf(msgt) != -1);
                // isole les messages de la plage WM_USER
                if (msgt >= 0x400 && msgt <= 0x800)
                {
                    isolate = true;
                }                
                
                if (isolate)
                {
                    // The base handler is skipped, so for an isolated WM_PAINT the control's Paint
                    // event is not raised once the engine exists.
                    m.Result = (IntPtr)res;
                }
                else
                {
                    base.WndProc(ref m);
                }
            }
            else
            {
                // Before Init every message takes the normal path, which is how the placeholder
                // drawing in VECControl_Paint reaches the screen.
                base.WndProc(ref m);
            }
        }
        public VEC_ViewCtrl()
        {
            InitializeComponent();
            // With these three ids isolated, the engine does all drawing of the control once Init
            // has run.
            msgisolate.Add(15); // WM_PAINT
            msgisolate.Add(133); // WM_NCPAINT
            msgisolate.Add(20); // WM_ERASEBKGND
        }

        private void VECControl_SizeChanged(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// In design mode this draws a blue frame with a label. At run time it draws a red frame
        /// only while the engine is missing, and draws nothing once Init has run. The text starts
        /// 96 px left of centre; at the default width of 460 that is x = 134, and a control
        /// narrower than 192 px starts it at a negative x.
        /// </summary>
        private void VECControl_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            if (DesignMode == true)
            {
                using (Pen pen = new Pen(Color.Blue, 2))
                using (Font font = new Font(FontFamily.GenericSansSerif, 9, FontStyle.Regular))
                using (SolidBrush brush = new SolidBrush(Color.Red))
                {
                    g.DrawRectangle(pen, new Rectangle(0, 0, this.Width, this.Height));
                    g.DrawString("View Virtual Console controle", font, brush, new PointF(this.Width / 2 - 96, this.Height / 2), StringFormat.GenericDefault);
                }
            }
            else
            {
                if (_runtime == null)
                {
                    using (Pen pen = new Pen(Color.Red, 2))
                    using (Font font = new Font(FontFamily.GenericSansSerif, 9, FontStyle.Regular))
                    using (SolidBrush brush = new SolidBrush(Color.Yellow))
                    {
                        g.DrawRectangle(pen, new Rectangle(0, 0, this.Width, this.Height));
                        g.DrawString("View Virtual Console controle not initialized", font, brush, new PointF(this.Width / 2 - 96, this.Height / 2), StringFormat.GenericDefault);
                    }
                }
            }
        }
        #region caté cachée
        /// <summary>
        /// These relays are called by ViewInputHandler. Each checks for subscribers first, so an
        /// input with no handler attached is simply dropped.
        /// </summary>
        internal void CallEventOnVECRequestKillFocus()
        {
            if (OnVECRequestKillFocus != null) OnVECRequestKillFocus(this);
        }
        internal void CallEventOnVECMouseLButtonDown(int page, Point petrue, Point pepos)
        {
            if (OnVECMouseLButtonDown != null) OnVECMouseLButtonDown(this, page, petrue, pepos);
        }
        internal void CallEventOnVECMouseLButtonUp(int page, Point petrue, Point pepos)
        {
            if (OnVECMouseLButtonUp != null) OnVECMouseLButtonUp(this, page, petrue, pepos);
        }
        internal void CallEventOnVECMouseRButtonDown(int page, Point petrue, Point pepos)
        {
            if (OnVECMouseRButtonDown != null) OnVECMouseRButtonDown(this, page, petrue, pepos);
        }
        internal void CallEventOnVECMouseRButtonUp(int page, Point petrue, Point pepos)
        {
            if (OnVECMouseRButtonUp != null) OnVECMouseRButtonUp(this, page, petrue, pepos);
        }
        internal void CallEventOnVECMouseMove(int page, Point petrue, Point pepos)
        {
            if (OnVECMouseMove != null) OnVECMouseMove(this, page, petrue, pepos);
        }
        #endregion
        #region Code généré par le Concepteur de composants
        /// <summary> 
        /// Variable nécessaire au concepteur.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Nettoyage des ressources utilisées.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Méthode requise pour la prise en charge du concepteur - ne modifiez pas 
        /// le contenu de cette méthode avec l'éditeur de code.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // VECControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "VECControl";
            this.Size = new System.Drawing.Size(460, 450);
            this.SizeChanged += new System.EventHandler(this.VECControl_SizeChanged);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.VECControl_Paint);
            this.ResumeLayout(false);

        }
        #endregion
    }

    /// <summary>
    /// Engine subclass that turns console input notifications into events on the owning
    /// VEC_ViewCtrl.
    /// </summary>
    class ViewInputHandler : VEC_Control
    {
        /// <summary>
        /// Set by VEC_ViewCtrl.Init; Trigger_Input1 dereferences it without a null check.
        /// </summary>
        public VEC_ViewCtrl view = null;
        /// <summary>
        /// The single msg value matches at most one of the six tests, so at most one event is
        /// raised. That event is raised before the base implementation runs, and the base result is
        /// always returned.
        /// </summary>
        public override bool Trigger_Input1(int page, VEC_Msg_Input msg, Point petrue, Point pepos)
        {
            if (msg == VEC_Msg_Input.LBUTTONDOWN) { view.CallEventOnVECMouseLButtonDown(page, petrue, pepos); }
            if (msg == VEC_Msg_Input.LBUTTONUP) { view.CallEventOnVECMouseLButtonUp(page, petrue, pepos); }
            if (msg == VEC_Msg_Input.RBUTTONDOWN) { view.CallEventOnVECMouseRButtonDown(page, petrue, pepos); }
            if (msg == VEC_Msg_Input.RBUTTONUP) { view.CallEventOnVECMouseRButtonUp(page, petrue, pepos); }
            if (msg == VEC_Msg_Input.MOUSEMOVE) { view.CallEventOnVECMouseMove(page, petrue, pepos); }
            if (msg == VEC_Msg_Input.KILLFOCUS) { view.CallEventOnVECRequestKillFocus(); }

            return base.Trigger_Input1(page, msg, petrue, pepos);
        }
        /// <summary>
        /// Passes the resize straight to the base engine unchanged.
        /// </summary>
        public override bool  Trigger_OnReSize(int cpage, Point pepos)
        {
            return base.Trigger_OnReSize(cpage, pepos);
        }
        /// <summary>
        /// Passes wheel input straight to the base engine unchanged; no event is raised for it.
        /// </summary>
        public override bool Trigger_InputWheelMouse(int page, uint param)
        {
            return base.Trigger_InputWheelMouse(page, param);
        }
    }
}
