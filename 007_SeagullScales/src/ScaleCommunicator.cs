namespace Seagull.Scales
{
    using System;
    using System.Diagnostics;
    using System.Threading;
	using System.Timers;
	using System.Globalization;

	/// <summary>Provides methods to capture weights from scales.</summary>
    public class ScaleCommunicator
    {
		/// <summary>
		/// Tracks which reply the last command asked for; ScaleDataReceived parses incoming data
		/// only by this value, so it must be set right after each SendData.
		/// </summary>
		private enum ExpectedScaleResponseType
		{
			None,
			StableWeight,
			ImmediateWeight,
			TareWeight,
			TareCommandAcknowledgment
		}

		private const int NumberOfRecentWeightReadingsToTrack = 100;

		/// <summary>Occurs when a new weight is captured from the scale</summary>
		public event EventHandler<WeightUpdatedEventArgs> WeightUpdated;

		/// <summary>Occurs before a weight is captured from the scale</summary>
		public event EventHandler<ScaleDataReceivedEventArgs> DataReceived;

		/// <summary>Occurs after data is sent to the scale</summary>
		public event EventHandler<ScaleDataReceivedEventArgs> DataSent;

        private AutoResetEvent m_stableWeightReady = new AutoResetEvent(false);
        private IScale m_protocol = null;
        private IScaleConnection m_connectionInterface = null;
        private WeightTracker m_weightTracker = new WeightTracker(NumberOfRecentWeightReadingsToTrack);
        private ProtocolSettings m_protocolSettings = null;
        /// <summary>
        /// Replaced in StartConnection by six polling intervals.
        /// </summary>
        private int m_dataReceivedTimeout = 2000;
		private System.Timers.Timer m_watchDogTimer = new System.Timers.Timer();
		private System.Timers.Timer m_pollingTimer = new System.Timers.Timer();
        private Thread m_fireEventThread = null;
        private ExpectedScaleResponseType m_expectedScaleResponseType = ExpectedScaleResponseType.None;
        private Object m_threadSyncObject = new Object();
        private Object m_capturedValueSyncObject = new Object();
        private DateTime m_lastReceivedTimestamp = DateTime.MinValue;
        private CultureInfo m_currentCulture;
		private byte[] m_getWeightCommand = null;
		private ExpectedScaleResponseType m_getWeightCommandResponseType = ExpectedScaleResponseType.None;
		private TareMethod m_tareMethod;
		private Weight m_tempNetWeight = null;
		private Weight m_tempGrossWeight = null;
		private Weight m_netWeight;
		private Weight m_tareWeight;
		private Weight m_emulatedTareWeight;
        private bool m_stable;
        private bool m_tempStable;

		/// <summary>Initializes a new instance of the ScaleCommunicator class.</summary>
		public ScaleCommunicator()
		{
			// Captured here so every timer callback and the event thread can run under the culture
			// of the thread that created this instance.
			m_currentCulture = Thread.CurrentThread.CurrentUICulture;
            this.m_watchDogTimer.Elapsed += new ElapsedEventHandler(OnWatchDogTimerElapsed);
            this.m_pollingTimer.Elapsed += new ElapsedEventHandler(OnPollingTimerElapsed);
			m_fireEventThread = new Thread(new ThreadStart(FireEventThreadRoutine));
 		}

		/// <summary>Gets a value indicating the protocol instance currently being used.</summary>
        public IScale Protocol
        {
            get
            {
                return m_protocol;
            }
        }

		/// <summary>Gets the tare method being used to determine net weight.</summary>
        /// <remarks>
        /// <para>
        /// <see cref="Seagull.Scales.TareMethod.None" /> - No commands will be sent to the scale
        /// to compute the tare weight.  The scale application can still use the WeightEnableTare
        /// property to tell if the scale has calculated the tare weight.  The Weight and TareWeight
        /// properties will return the same values each time they are accessed until the
        /// EnableTare or ClearTare methods are called.
        /// </para>
        /// <para><see cref="Seagull.Scales.TareMethod.UseScale" /> - This will enable the "Tare" command and the scale provides the tare
        /// weight.  The scale application can determine if it will use the scale or
        /// emulate using the CanUseScaleTare property.
        /// Some scale protocols do not support this method which will result in a run-time error.</para>
        /// <para><see cref="Seagull.Scales.TareMethod.Simulate" /> - The NoHardware object
        /// will calcualte the tare locally using weight captured from the scale.</para>
        /// <para>The Weight and TareWeight properties will not return valid net weights until an initial weight.</para>
        /// <para>This member can also return the value <see cref="Seagull.Scales.TareMethod.Ignore" /></para>
        /// </remarks>
        public TareMethod TareMethod
        {
            get
            {
                return m_tareMethod;
            }
        }

        /// <summary>Gets or sets a value indicating if the ScaleCommunicator is paused.</summary>
        /// <remarks> When the ScaleCommunicator is paused, no weight requests are sent to the scale and no <see cref="Seagull.Scales.ScaleCommunicator.WeightUpdated" /> events are raised.  This property does not control the <see cref="Seagull.Scales.ScaleCommunicator.DataSent" /> and <see cref="Seagull.Scales.ScaleCommunicator.DataReceived" /> events.
        /// </remarks>
        public bool Paused
        {
            // Checked on each polling tick, each watchdog tick and in the event thread; while
            // true, a captured weight still wakes the event thread but no WeightUpdated is raised.
            get;
            set;
        }

		/// <summary>
		/// Only polling with the stable-weight command reports StableWeight; None also maps to
		/// ImmediateWeight.
		/// </summary>
		private WeightCommandType WeightCommandType
		{
			get
			{
				if (m_getWeightCommandResponseType == ExpectedScaleResponseType.StableWeight)
				{
					return WeightCommandType.StableWeight;
				}
				else
				{
					return WeightCommandType.ImmediateWeight;
				}
			}
		} 

		/// <summary>Start Communications with a scale.</summary>
        /// <param name="protocol">Specifies the <see cref="Seagull.Scales.IScale" />instance that will be used.</param>
        /// <param name="scaleDefinition">Specifies a <see cref="Seagull.Scales.ScaleDefinition" />instance that contains connection settings</param>
        /// <param name="autoCapture">If Stable weight is achievable, use it as default</param>
        /// <returns> The tare method used to compute net weight.</returns>
        public TareMethod StartConnection(IScale protocol, ScaleDefinition scaleDefinition, bool autoCapture)
        {
            lock (m_threadSyncObject)
            {
                m_protocol = protocol;
                m_netWeight = null;
                m_tareWeight = null;
                m_tempNetWeight = null;
                m_tempGrossWeight = null;
                m_emulatedTareWeight = null;
                // With a null protocol the weights are still cleared but no connection is opened,
                // and Simulate is returned.
                if (m_protocol != null)
                {
                    // Any port settings other than serial are treated as TCP.
                    if (scaleDefinition.PortSettings is SerialPortSettings)
                    {
                        m_connectionInterface = new SerialConnection();
                    }
                    else
                    {
						m_connectionInterface = new TcpConnection();
                    }
					
                    // using configured weight units
                    m_protocol.CurrentUnit = scaleDefinition.WeightUnits;
 
                    // open the serial port or TCP connection
                    m_connectionInterface.OpenConnection(scaleDefinition.PortSettings);

                    // enable data received events
                    m_connectionInterface.DataReceived += new EventHandler<ScaleDataReceivedEventArgs>(ScaleDataReceived);

                    // make a clone of our protocol settings
                    m_protocolSettings = (ProtocolSettings)scaleDefinition.ProtocolSettings.Clone();

                    // set up our wait thread
                    this.m_fireEventThread = new Thread(new ThreadStart(FireEventThreadRoutine));
                    // Handlers of WeightUpdated run on this thread, so it gets the captured
                    // culture.
                    this.m_fireEventThread.CurrentUICulture = m_currentCulture;
                    this.m_fireEventThread.Start();

                    // initialize weight capture window
                    m_weightTracker.Flush();
                    // One reading per polling interval across the stable period, plus one so both
                    // ends of the window are kept; for example a 1000 ms period at 200 ms polling
                    // keeps 1000 / 200 + 1 = 6 readings. Integer division drops any remainder.
                    m_weightTracker.MaxReadings = (m_protocolSettings.StableWeightPeriod / m_protocolSettings.PollingInterval) + 1;

                    // initialize timers
                    this.m_pollingTimer.Interval = this.m_protocolSettings.PollingInterval;
                    // With 200 ms polling the timeout is 1200 ms and the watchdog checks every 600
                    // ms, so a silent scale is noticed between one and one and a half timeouts.
                    this.m_dataReceivedTimeout = this.m_protocolSettings.PollingInterval * 6;
                    this.m_watchDogTimer.Interval = this.m_dataReceivedTimeout / 2;

					// determine the command to use
					if (autoCapture)
					{
						// Immediate readings let the local weight tracker judge stability, which
						// UsePC asks for and which scales without a stable command need.
						if (m_protocolSettings.StableWeightMethod == StableWeightMethod.UsePC || !m_protocol.HasStableWeightCommand)
						{
							// if we want to calculate stable weight ourselves
							// against immediate weight or if the scale protocol does not 
							// support a stable weight command, use the weight command
							m_getWeightCommand = m_protocol.ImmediateWeightCommand;
							m_getWeightCommandResponseType = ExpectedScaleResponseType.ImmediateWeight;

						}
						else
						{
							// otherwise use the scale calculated stable weight command
							m_getWeightCommand = m_protocol.StableWeightCommand;
							m_getWeightCommandResponseType = ExpectedScaleResponseType.StableWeight;
						}
					}
					else
					{
						// autoCapture is false so prefer immediate weight
						if (m_protocol.HasImmediateWeightCommand)
						{
							// Without autoCapture the immediate command is used where one exists,
							// and the stable command only as a fallback.
							m_getWeightCommand = m_protocol.ImmediateWeightCommand;
							m_getWeightCommandResponseType = ExpectedScaleResponseType.ImmediateWeight;
						}
						else
						{
							m_getWeightCommand = m_protocol.StableWeightCommand;
							m_getWeightCommandResponseType = ExpectedScaleResponseType.StableWeight;
						}
					}
                    
					// determine the tare method - resolve Default option
                    if (m_protocolSettings.TareMethod == TareMethod.Default)
                    {
                        if (m_protocol.CanUseScaleTare())
                        {
                            m_tareMethod = TareMethod.UseScale;
                        }
                        else
                        {
                            m_tareMethod = TareMethod.Simulate;
                        }
                    }
                    else
                    {
                        m_tareMethod = m_protocolSettings.TareMethod;
                    }

                    // clear the scale's tare weight when the command is available and we are simulating
                    if (m_protocol.HasClearTareWeightCommand && m_tareMethod == TareMethod.Simulate)
                    {
                        // Expecting None means the reply to this command is never parsed as a
                        // weight.
                        SendData(m_protocol.ClearTareWeightCommand);
                        m_expectedScaleResponseType = ExpectedScaleResponseType.None;
                    }

                    // initialize the scale
                    if (m_protocol.HasInitializeCommand)
                    {
                        SendData(m_protocol.InitializeCommand);
                        m_expectedScaleResponseType = ExpectedScaleResponseType.None;
                    }

                    // start the process of collecting weight
					StartNextRequest();

					// start the watchdog timer
					this.m_watchDogTimer.Start();

					// The returned value is the resolved method, never Default.
					return m_tareMethod;
                }
                return TareMethod.Simulate;
            }
        }
        
		/// <summary>Stop communications with a scale.</summary>
		public void StopConnection()
        {
            lock (m_threadSyncObject)
            {
                m_expectedScaleResponseType = ExpectedScaleResponseType.None;

                // stop the timers
                this.m_watchDogTimer.Stop();
                this.m_pollingTimer.Stop();

                // The event thread leaves its loop through the ThreadAbortException handler.
                this.m_fireEventThread.Abort();

                // close the transport
                if (m_connectionInterface != null)
                {
                    // A new delegate with the same target and method removes the handler added in
                    // StartConnection.
                    m_connectionInterface.DataReceived -= new EventHandler<ScaleDataReceivedEventArgs>(ScaleDataReceived);
                    m_connectionInterface.CloseConnection();
                }
                // After this, late callbacks still raise DataReceived but stop at the null check
                // in ScaleDataReceived.
                m_connectionInterface = null;
            }
        }

		private void OnPollingTimerElapsed(Object sender, ElapsedEventArgs e)
        {
            // Any exception from a send is discarded; the polling timer then stays stopped until
            // the watchdog restarts it.
            try
            {
                if(!this.Paused)
                {
					lock (m_threadSyncObject)
                    {
                        Thread.CurrentThread.CurrentUICulture = m_currentCulture;
                        // Each tick sends exactly one request: the timer stays stopped until
                        // StartNextRequest runs after the reply is handled or the watchdog fires.
                        this.m_pollingTimer.Stop();
 
                        if (m_connectionInterface != null)
                        {
							SendData(m_getWeightCommand);
							// Set under the same lock that ScaleDataReceived takes, so a reply
							// cannot be handled before the expected type is known.
							m_expectedScaleResponseType = m_getWeightCommandResponseType;
                        }
                    }
                }
			}
			catch
			{
			}
		}

        /// <summary>
        /// This function is the core of this class.  Its goal is to get a weight and make
        /// it available to the FireEventThreadRoutine function as quickly as
        /// possible, so it cannot block on anything.
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">event args</param>
        private void ScaleDataReceived(Object sender, ScaleDataReceivedEventArgs e)
        {
            lock (m_threadSyncObject)
            {
				Thread.CurrentThread.CurrentUICulture = m_currentCulture;

				// Raised while the lock is held; a handler that waits on another thread which
				// needs this lock would never return.
				if (this.DataReceived != null)
				{
					this.DataReceived(this, e);
				}

                if (m_connectionInterface == null)
                {
                    return;
                }
                // Any data, even data that does not parse, counts as a sign of life for the
                // watchdog.
                m_lastReceivedTimestamp = DateTime.Now;

                if (m_expectedScaleResponseType == ExpectedScaleResponseType.StableWeight || m_expectedScaleResponseType == ExpectedScaleResponseType.ImmediateWeight)
                {
                    Weight parsedWeight = null;
                    Weight parsedNetWeight = null;
                    Weight parsedGrossWeight = null;
                    Weight parsedTareWeight = null;
                    if (m_expectedScaleResponseType == ExpectedScaleResponseType.ImmediateWeight)
                    {
                        parsedWeight = m_protocol.ParseImmediateWeight(e.DataBuffer, e.Count, out parsedNetWeight, out parsedGrossWeight, out parsedTareWeight);
                    }
                    else
                    {
                        parsedWeight = m_protocol.ParseStableWeight(e.DataBuffer, e.Count, out parsedNetWeight, out parsedGrossWeight, out parsedTareWeight);
                    }
                    // When nothing parses, polling is not restarted; the request stays outstanding
                    // until the watchdog timeout passes since this data.
                    if (parsedWeight != null || parsedNetWeight != null || parsedGrossWeight != null)
                    {
                        bool stable = false;

                        // the weight stability is used to decide on the stable indicator.  If the
                        // net weight is available, it is used.  If not, the gross weight is used.
                        // If neither net or gross is parsed, we use the full weight data
						if (m_expectedScaleResponseType == ExpectedScaleResponseType.ImmediateWeight)
						{
							// Stability checks apply only to immediate readings; net is preferred
							// over gross, and gross over the full weight.
							try
							{
								// add the new weight into the history window
								if (parsedNetWeight != null)
								{
									m_weightTracker.Add(parsedNetWeight);
									stable = m_protocol.IsLastParsedNetWeightStable();
								}
								else if (parsedGrossWeight != null)
								{
									m_weightTracker.Add(parsedGrossWeight);
									stable = m_protocol.IsLastParsedGrossWeightStable();
								}
								else
								{
									m_weightTracker.Add(parsedWeight);
									stable = m_protocol.IsLastParsedWeightStable();
								}
								if (!stable)
								{

									// check the capture window
									DateTime currentTime = DateTime.Now;
									int numberOfValues = 0;
									// Readings from the last StableWeightPeriod milliseconds are
									// compared; both exceptions below mean the window held too few
									// of them.
									double differenceAmount = m_weightTracker.VarianceAmount(currentTime.Subtract(new System.TimeSpan(0, 0, 0, 0, m_protocolSettings.StableWeightPeriod)), currentTime, out numberOfValues);

									stable = (differenceAmount < m_protocolSettings.MaximumPercentChange);
								}
							}
							catch (NotEnoughDataException)
							{
								// window must have zero entries in it
								stable = false;
							}
							catch (NoDataInTimeWindowException)
							{
								// window must have zero entries in it
								stable = false;
							}
						}
						else // if we asked for stable weight, report it as stable
						{
							// A reply to the stable-weight command is reported as stable without
							// checking the history.
							stable = true;
						}

						// save our temp values, we will need them for tare later
                        m_tempStable = stable;
                        // Kept for the tare reply, which may carry only a tare; the full weight
                        // stands in when no net value was parsed.
                        m_tempNetWeight = parsedNetWeight ?? parsedWeight;
                        m_tempGrossWeight = parsedGrossWeight;

						Weight calculatedNetWeight = null;
						Weight calculatedTareWeight = null;
						Weight calculatedGrossWeight = null;
						CalculateWeights(parsedNetWeight, parsedGrossWeight, parsedTareWeight, out calculatedNetWeight, out calculatedGrossWeight, out calculatedTareWeight);
	                
                        // calculate tare weight
                        if (m_tareMethod == TareMethod.Simulate)
                        {
							// handled calculated gross weight
							Weight simulatedNetWeight = calculatedNetWeight ?? parsedWeight ?? parsedGrossWeight;
							// Never null here: at least one of the three parsed values is set, and
							// a parsed net value passes through CalculateWeights unchanged.
							if (m_emulatedTareWeight != null)
							{
								// need to account for tare weight embedded in our weight value
								simulatedNetWeight.Subtract(m_emulatedTareWeight);
							}
							// For example a reading of 12.5 with an emulated tare of 2.0 is
							// reported as net 10.5 with tare 2.0.
							SetCurrentWeight(simulatedNetWeight, m_emulatedTareWeight, stable);
							StartNextRequest();
                        } 
						else if (m_tareMethod == TareMethod.UseScale)
							{
							// if we are getting calculated net and gross, use it
							// assuming the scale calculated the gross and net in the same battery as the weight
							if (calculatedNetWeight != null && calculatedTareWeight != null)
							{
								SetCurrentWeight(calculatedNetWeight, calculatedTareWeight, stable);
								StartNextRequest();
							}
							else if (m_protocol.HasGetTareWeightCommand)
							{
                                // Polling stays stopped until the tare reply arrives, so the saved
                                // temporary values still belong to this reading.
                                SendData(m_protocol.GetTareWeightCommand);
								m_expectedScaleResponseType = ExpectedScaleResponseType.TareWeight;
							}
							else
							{
								// no get tare weight type command, just use the weight that we have
								SetCurrentWeight(parsedNetWeight ?? parsedWeight ?? parsedGrossWeight, m_emulatedTareWeight, stable);
								StartNextRequest();
							}
						}
						else
						{
							SetCurrentWeight(parsedNetWeight ?? parsedWeight ?? parsedGrossWeight, m_emulatedTareWeight, stable);
							StartNextRequest();
                        }
						
					}
				}
                else
                {
                    // are we expecting a tare weight response?
                    if (m_expectedScaleResponseType == ExpectedScaleResponseType.TareWeight && (m_tempNetWeight != null || m_tempGrossWeight != null))
                    {
                            // parse the tare weight
                            Weight parsedNetWeight = null;
                            Weight parsedGrossWeight = null;
							Weight parsedTareWeight = null;

							// parsed tare weight to get all possible weight values
							Weight parsedWeight = m_protocol.ParseTareWeight(e.DataBuffer, e.Count, out parsedNetWeight, out parsedGrossWeight, out parsedTareWeight);

							// if we got a weight or a tare weight back use that
							if (parsedWeight != null || parsedTareWeight != null)
							{
								// net weight = parsed net weight or the last net weight captured
								Weight calculatedNetWeight = parsedNetWeight != null ? parsedNetWeight : this.m_tempNetWeight;
								Weight calculatedGrossWeight = parsedGrossWeight != null ? parsedGrossWeight : this.m_tempGrossWeight;
								Weight calculatedTareWeight = parsedTareWeight != null ? parsedTareWeight : parsedWeight;

								Weight updatedNetWeight = null;
								Weight updatedTareWeight = null;
								Weight updatedGrossWeight = null;

								// If no tare can be worked out here, no weight is reported and
								// polling resumes only when the watchdog fires.
								this.CalculateWeights(calculatedNetWeight, calculatedGrossWeight, calculatedTareWeight, out updatedNetWeight, out updatedGrossWeight, out updatedTareWeight);
		                                
                                // Select the current weight, tare weight, and gross weight
                                if (updatedTareWeight != null)
                                {
                                    // the scale provides net, or something we can calculate net, and tare so we can show the results after tare is applied
                                    SetCurrentWeight(updatedNetWeight, updatedTareWeight, this.m_tempStable);
                                    StartNextRequest();
                                }
                            }
					}
                    else if (m_expectedScaleResponseType == ExpectedScaleResponseType.TareCommandAcknowledgment)
                    {
                        // calling ParseAcknowledgment for its side effect of checking for NAK
                        bool? ack = m_protocol.ParseTareAcknowledgment(e.DataBuffer, e.Count);
                        // A null result leaves the tare request pending; only a definite
                        // acknowledgment or rejection resumes polling.
                        if (ack.HasValue)
                        {
                            StartNextRequest();
                        }
                    }
                    else
                    {
                        // Also reached for a tare reply when no weight was saved beforehand, so
                        // polling resumes without parsing it.
                        StartNextRequest();
                    }
                }
            }
        }

		/// <summary>
		/// Fills in the missing one of net, gross and tare from the other two; with fewer than two
		/// inputs the values are returned unchanged. Net with tare is tried first.
		/// </summary>
		private void CalculateWeights(Weight netWeight, Weight grossWeight, Weight tareWeight, out Weight outNetWeight, out Weight outGrossWeight, out Weight outTareWeight)
		{
			outNetWeight = netWeight;
			outGrossWeight = grossWeight;
			outTareWeight = tareWeight;

			// tare and net
			// OR gross and net
			// OR gross and tare
			// fill in the blanks, so we can append tare weight if the scale is not doing it
			// or selectively clear emulated tare
			if (netWeight != null && tareWeight != null)
			{
				outNetWeight = netWeight;
				// For example net 10 with tare 2 gives gross 12.
				outGrossWeight = netWeight + tareWeight;  //  Gross = Net + Tare
				outTareWeight = tareWeight;
			}
			else if (netWeight != null && grossWeight != null)
			{
				outNetWeight = netWeight;
				outGrossWeight = grossWeight;
				// For example gross 12 with net 10 gives tare 2.
				outTareWeight = grossWeight - netWeight;  //  Tare = Gross - Net
			}
			else if (grossWeight != null && tareWeight != null)
			{
				// For example gross 12 with tare 2 gives net 10.
				outNetWeight = grossWeight - tareWeight;  //  Net = Gross - Tare
				outGrossWeight = grossWeight;
				outTareWeight = tareWeight;
			}
			
		}

		private void SetCurrentWeight(Weight stableNetWeight, Weight tareWeight, bool stable)
        {
            // Each call signals the event thread; several calls before it wakes collapse into one
            // event carrying the latest values.
            lock (m_capturedValueSyncObject)
            {
                m_netWeight = stableNetWeight;
                m_tareWeight = tareWeight;
                m_stable = stable;

                // apply simulated tare weight if net weight is returned
                if (tareWeight == null && stableNetWeight != null)
                {
                    // Listeners always get a tare alongside a net weight, zero in the same units
                    // when none was given.
                    m_tareWeight = new Weight(0, stableNetWeight.Units);
                }

                // do an override event for all values regardless of stability
                m_stableWeightReady.Set();
            }
        }

		private void StartNextRequest()
        {
            // Cleared first so a late reply lands in the fallback branch instead of being parsed
            // as a weight.
            m_expectedScaleResponseType = ExpectedScaleResponseType.None;
            m_pollingTimer.Start();
        }

        private void SendData(byte[] data)
		{
            // DataSent is raised only after Send returns.
            m_connectionInterface.Send(data, 0, data.Length);
            if(this.DataSent != null)
			{
                this.DataSent(this, new ScaleDataReceivedEventArgs(data, data.Length));
            }
        }

		private void OnWatchDogTimerElapsed(Object sender, ElapsedEventArgs e)
        {
            if (!this.Paused)
            {
                lock (m_threadSyncObject)
                {
                    Thread.CurrentThread.CurrentUICulture = m_currentCulture;
                    // Before any data has arrived the timestamp is MinValue, so the first tick
                    // reports no weight.
                    TimeSpan timeSinceLastDataReceived = DateTime.Now.Subtract(m_lastReceivedTimestamp);
					if (timeSinceLastDataReceived.TotalMilliseconds > this.m_dataReceivedTimeout)
                    {
                        LogUtility.TraceSource.TraceEvent(TraceEventType.Verbose, 0, "ScaleCommuicator.OnWatchDogTimerElapsed elapsed:{0}, threshold:{1}\n", timeSinceLastDataReceived.TotalMilliseconds, m_dataReceivedTimeout);
                        Trace.TraceError("ScaleCommuicator.OnWatchDogTimerElapsed time elapsed:{0}ms, threshold:{1}ms", timeSinceLastDataReceived.TotalMilliseconds, m_dataReceivedTimeout);
                         
                        // A null, unstable weight tells listeners that the scale has stopped
                        // answering.
                        SetCurrentWeight(null, null, false);
                        // Reset so the next report of silence comes only after another full
                        // timeout.
                        m_lastReceivedTimestamp = DateTime.Now;
                        StartNextRequest();
                    }
                }
            }
        }

		private void FireEvent(Weight weight, Weight tareWeight, bool stable)
        {
            if (this.WeightUpdated != null)
            {
                foreach (Delegate del in WeightUpdated.GetInvocationList())
                {
                    EventHandler<WeightUpdatedEventArgs> eventInstance = (EventHandler<WeightUpdatedEventArgs>)del;
                    try
					{
						// WeightCommandType is read for each handler, so handlers see the setting
						// current when they run.
						eventInstance(this, new WeightUpdatedEventArgs(weight, tareWeight, stable, this.WeightCommandType));
                    }
                    catch
                    {
                        // ignore errors raised by an event handler so that the other handlers are still invoked
                    }
                }
            }
        }

		/// <summary>
		/// Runs until aborted; copies are taken under the capture lock and the event is raised
		/// outside it, so slow handlers do not block SetCurrentWeight.
		/// </summary>
		private void FireEventThreadRoutine()
        {
            WaitHandle[] waitHandles = {m_stableWeightReady};
            // this is a worker thread, do not alter UI
            while (true)
            {
                try
                {
                    WaitHandle.WaitAny(waitHandles);
                    if (!this.Paused)
                    {
                        Weight weight = null;
                        Weight tareWeight = null;
                        bool stable = false;
                        lock (m_capturedValueSyncObject)
                        {
                            if (m_netWeight != null)
                            {
                                weight = new Weight(m_netWeight);
                            }
                            if (m_tareWeight != null)
                            {
                                tareWeight = new Weight(m_tareWeight);
                            }
                            stable = m_stable;
                        }

                        // raise the event with copies of the captured values
                        FireEvent(weight, tareWeight, stable);
                    }
                }
                catch (ThreadAbortException)
                {
                    // don't raise an event
                    break;
                }
                catch
                {
                    // ignore errors and keep waiting for the next weight
                }
            }
        }

		/// <summary>
		/// Clears the current tare weight.
		/// </summary>
		/// <remarks>If the weight gathering method is currently <see cref="Seagull.Scales.TareMethod.Simulate" /> then the emulated tare weight is set to null. Otherwise a command is sent to the scale to clear the tare weight.</remarks>
		public void ClearTareWeight()
		{
            if (m_protocol != null)
            {
                lock (m_threadSyncObject)
                {
					// In Simulate mode no command is sent; only the local tare is dropped.
					if (m_tareMethod == TareMethod.Simulate)
					{
						ClearEmulatedTareWeight();
					}
					else if (m_protocol.HasClearTareWeightCommand && m_connectionInterface != null)
					{
						this.SendData(m_protocol.ClearTareWeightCommand);
						m_expectedScaleResponseType = ExpectedScaleResponseType.None;
					}
				}
            }
        }

		/// <summary>
		/// Clears the current tare weight that is being emulated locally.
		/// </summary>
		/// <remarks>Emulated tare applies when weights boxed by <see cref="Seagull.Scales.TareMethod.Simulate" />. This method has no affects when the TareWeighMethod is otherwise unless the scale is also emulating tare.</remarks>
		public void ClearEmulatedTareWeight()
		{
			lock (m_threadSyncObject)
			{
                if (m_emulatedTareWeight != null)
                {
					Weight tareWeight = null;
                    if (m_netWeight != null)
                    {
                        // The tare is added back so the reported net becomes the gross; for
                        // example net 0 with tare 5 becomes net 5 with tare 0.
                        m_netWeight.Add(m_emulatedTareWeight);
						tareWeight = new Weight(0, m_netWeight.Units);
                    }
                    m_emulatedTareWeight = null;
                    this.SetCurrentWeight(m_netWeight, tareWeight, m_stable);
				}
			}
		}
        
		/// <summary>
		/// Sends the Tare Weight command to the scale.
		/// </summary>
		/// <remarks>If the weight gathering method is currently <see cref="Seagull.Scales.TareMethod.Simulate" /> then emulated tare weight is maintained so that the net weight emulated tare weight is the same as the gross weight. Otherwise a command is sent to the scale to accumulate the net weight the tare weight is also retreived.
		/// </remarks>
		public void Tare()
        {
            if (m_protocol != null)
            {
                lock (m_threadSyncObject)
                {
                    // if we are emulating, do emulated tare
                    if (m_tareMethod == TareMethod.Simulate && m_netWeight != null)
                    {
                        // The current net joins the emulated tare and the reported net drops to
                        // zero; for example tare 2 with net 3 becomes tare 5 with net 0.
                        if (m_emulatedTareWeight == null)
                        {
                            m_emulatedTareWeight = m_netWeight;
                        }
                        else
                        {
                            m_emulatedTareWeight.Add(m_netWeight);
                        }

                        this.SetCurrentWeight(new Weight(0, m_netWeight.Units), m_emulatedTareWeight, m_stable);

                    }
                    else if (m_protocol.HasTareCommand && m_connectionInterface != null)
                    {
                        // Stopped so that no weight request goes out between the tare command and
                        // its acknowledgment.
                        m_pollingTimer.Stop();

                        Weight totalWeight = null;
                        lock (m_capturedValueSyncObject)
                        {
                            Weight currentNetWeight = m_netWeight;
                            Weight currentTareWeight = m_tareWeight;
                            
                            // The gross weight is rebuilt from the last reported values; for
                            // example net 10.5 with tare 2 gives 12.5.
                            if (currentNetWeight != null && currentTareWeight != null)
                            {
                                // Request for a Gross Weight Sample
                                totalWeight = currentNetWeight + currentTareWeight;
                            }
                        }
                        
                        if (totalWeight != null)
                        {
                            // request for a Tare Weight Sample

                            string gross = Convert.ToString(totalWeight.Value, CultureInfo.InvariantCulture);
                            // The invariant culture keeps the decimal point a period whatever the
                            // thread culture, and the gross value replaces the <GrossWeight>
                            // placeholder in the command.
                            string commandString = System.Text.Encoding.ASCII.GetString(m_protocol.TareCommand);
                            string commandAndData = System.Text.RegularExpressions.Regex.Replace(commandString, "<GrossWeight>", gross);
                            SendData(System.Text.Encoding.ASCII.GetBytes(commandAndData));
                            // Without an acknowledgment to wait for, polling resumes at once.
                            if (m_protocol.DoesTareCommandSendAResponse)
                            {
                                m_expectedScaleResponseType = ExpectedScaleResponseType.TareCommandAcknowledgment;
                            }
                            else
                            {
                                StartNextRequest();
                            }
                        }
                    }
                }
            }
		}
	}
}
