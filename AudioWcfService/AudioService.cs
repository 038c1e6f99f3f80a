/*
 * Exposes the machine's audio hardware through a WCF service: it lists capture and render devices,
 * records from a chosen capture device to a WAV or MP3 file for a fixed number of seconds, plays a
 * time slice of a file on a chosen output device, and converts between WAV and MP3. Devices are
 * found by pairing NAudio's WinMM device indexes with Core Audio endpoints whose friendly name
 * starts with the WinMM product name. A recording is set up by waveSource_StartRecording, written
 * by the DataAvailable handler, and ended when the timer fires and the RecordingStopped handler
 * closes the writer. Players live in a static list keyed by output-device GUID, so Stop and Pause
 * calls reach players made by earlier calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NAudio.Wave;
using NAudio.CoreAudioApi;
using NAudio.Lame;
using System.Threading.Tasks;
using System.Timers;
using NAudio.Wave.SampleProviders;

namespace AudioWcfService
{
    /// <summary>
    /// PerCall gives every operation a fresh instance, so the recording fields below belong only to
    /// the call that started recording; only the static players list lasts between calls.
    /// </summary>
    [System.ServiceModel.ServiceBehavior(InstanceContextMode = System.ServiceModel.InstanceContextMode.PerCall)]
    public class AudioService : IAudioService
    {
        /// <summary>
        /// Capture device opened by waveSource_StartRecording and disposed in
        /// waveSource_RecordingStopped.
        /// </summary>
        private IWaveIn waveSource;
        /// <summary>
        /// Either a LameMP3FileWriter or a WaveFileWriter, fed by the DataAvailable handler and
        /// closed when recording stops.
        /// </summary>
        private Stream fileWriter;

        /// <summary>
        /// Recording limit in seconds, turned into the timer interval.
        /// </summary>
        int length;
        /// <summary>
        /// Static so it outlives the per-call instance; CreateInstance keeps at most one entry per
        /// Product_GUID by removing the old one before adding.
        /// </summary>
        public static List<WaveOutPlayer> players = new List<WaveOutPlayer>();
        /// <summary>
        /// Stop timer for the current recording; see OnTimedEvent.
        /// </summary>
        System.Timers.Timer aTimer;

        /// <summary>
        /// Appends a timestamped line to a per-day file under Logs in the application base
        /// directory, creating the folder if needed; the hh format gives a 12-hour clock with no
        /// AM/PM marker. Any failure goes to the console and is swallowed, so logging never throws
        /// to the caller.
        /// </summary>
        public void AppendLog(string Log)
        {
            try
            {
                Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "\\Logs\\");
                StreamWriter logWriter = File.AppendText(AppDomain.CurrentDomain.BaseDirectory + "\\Logs\\" + DateTime.Now.ToString("MMddyyyy") + ".log");
                logWriter.WriteLine(DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss") + " :: " + Log);
                logWriter.Close();
                logWriter.Dispose();

                GC.WaitForPendingFinalizers();
                GC.Collect();

                GC.WaitForPendingFinalizers();
                GC.Collect();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// The timer starts disabled; only waveSource_StartRecording sets its interval and enables
        /// it.
        /// </summary>
        public AudioService()
        {
            aTimer = new System.Timers.Timer();
            aTimer.Elapsed += new ElapsedEventHandler(OnTimedEvent);
            aTimer.AutoReset = true;
            aTimer.Enabled = false;
        }

        /// <summary>
        /// StopRecording raises RecordingStopped, which disposes the device and closes the file;
        /// disabling the AutoReset timer keeps it from firing again, so it acts once per recording.
        /// </summary>
        public void OnTimedEvent(object source, ElapsedEventArgs e)
        {
            try
            {
                waveSource.StopRecording();
                aTimer.Enabled = false;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Echoes the value, e.g. 5 gives "You entered: 5"; touches no audio state.
        /// </summary>
        public string GetData(int value)
        {
            return string.Format("You entered: {0}", value);
        }

        /// <summary>
        /// Appends "Suffix" only when BoolValue is true, so a default CompositeType comes back as
        /// "Hello Suffix".
        /// </summary>
        public CompositeType GetDataUsingDataContract(CompositeType composite)
        {
            if (composite == null)
            {
                throw new ArgumentNullException("composite");
            }
            if (composite.BoolValue)
            {
                composite.StringValue += "Suffix";
            }
            return composite;
        }

        /// <summary>
        /// Walks the WinMM device indexes and, for each, takes the first active Core Audio endpoint
        /// whose FriendlyName starts with the WinMM ProductName. An index with no such endpoint is
        /// left out, so each list can be shorter than WaveIn.DeviceCount or WaveOut.DeviceCount.
        /// </summary>
        public AudioDevices GetAllAudioDevices()
        {
            AppendLog("GetAllAudio Device Started");
            AudioDevices audiodevices = new AudioDevices();
            MMDeviceEnumerator enumerator = new MMDeviceEnumerator();
            int waveInDevices = WaveIn.DeviceCount;

            List<AudioInputDevices> lstaudiodevices = new List<AudioInputDevices>();
            for (int waveInDevice = 0; waveInDevice < waveInDevices; waveInDevice++)
            {
                WaveInCapabilities deviceInfo = WaveIn.GetCapabilities(waveInDevice);
                foreach (MMDevice device in enumerator.EnumerateAudioEndPoints(DataFlow.Capture, DeviceState.Active))
                {
                    if (device.FriendlyName.StartsWith(deviceInfo.ProductName))
                    {
                        AudioInputDevices inputDevice = new AudioInputDevices();
                        // Endpoint IDs are dot-separated and end in a braced GUID, so the last
                        // segment is that GUID; waveSource_StartRecording matches against it with
                        // braces removed.
                        inputDevice.ID = device.ID.Split('.').Last();
                        inputDevice.FriendlyName = device.FriendlyName;
                        inputDevice.DeviceFriendlyName = device.DeviceFriendlyName;
                        inputDevice.State = device.State.ToString();
                        // Sample rate and channels come from the endpoint's shared-mode mix
                        // format, not from WinMM capabilities.
                        inputDevice.SampleRate = (device.AudioClient.MixFormat.SampleRate).ToString();
                        inputDevice.Channels = device.AudioClient.MixFormat.Channels.ToString();
                        lstaudiodevices.Add(inputDevice);
                        break;
                    }
                }
            }
            AppendLog("No. of Audio Input devices : " + lstaudiodevices.Count);

            List<AudioOutputDevices> lstspeakers = new List<AudioOutputDevices>();
            {
                int waveOutDevices = WaveOut.DeviceCount;
                for (int waveOutDevice = 0; waveOutDevice < waveOutDevices; waveOutDevice++)
                {
                    WaveOutCapabilities deviceInfo = WaveOut.GetCapabilities(waveOutDevice);
                    foreach (MMDevice device in enumerator.EnumerateAudioEndPoints(DataFlow.Render, DeviceState.Active))
                    {
                        if (device.FriendlyName.StartsWith(deviceInfo.ProductName))
                        {
                            AudioOutputDevices outputDevice = new AudioOutputDevices();
                            // Output IDs are the WinMM ProductGuid, the same value Play compares;
                            // Guid.ToString() gives the hyphenated form without braces.
                            outputDevice.ID = deviceInfo.ProductGuid.ToString();
                            outputDevice.FriendlyName = device.FriendlyName;
                            outputDevice.DeviceFriendlyName = device.DeviceFriendlyName;
                            outputDevice.State = device.State.ToString();
                            lstspeakers.Add(outputDevice);
                            break;
                        }
                    }
                }
            }
            AppendLog("No. of Audio Output devices : " + lstspeakers.Count);

            audiodevices.AudioIN = lstaudiodevices;
            audiodevices.AudioOut = lstspeakers;

            return audiodevices;
        }

        /// <summary>
        /// Runs setup on a thread-pool task and returns "Recording" once capture has started, not
        /// when it ends; a setup exception faults the returned task.
        /// </summary>
        public async Task<string> StartRecording(int samplerate, string format, int channels, string filespec, string ID, int limit, string fileGuid)
        {
            AppendLog("Record Started");
            return await Task.Factory.StartNew<string>(() =>
            {
                waveSource_StartRecording(samplerate, format, channels, filespec, ID, limit, fileGuid);
                return "Recording";
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Synchronous variant behind the Record web GET; failures come back as the exception
        /// message instead of "Recording", so callers must check the string.
        /// </summary>
        public string StartRecordings(int samplerate, string format, int channels, string filespec, string ID, int limit, string fileGuid)
        {
            try
            {
                waveSource_StartRecording(samplerate, format, channels, filespec, ID, limit, fileGuid);
                return "Recording";
            }
            catch (Exception ex)
            {
                AppendLog("Exception in StartRecordings " + ex.Message);
                return ex.Message;
            }
        }

        /// <summary>
        /// Finds the WinMM input index whose endpoint GUID equals ID, opens it as 16-bit PCM at the
        /// requested rate and channels, creates the output file and starts the limit timer. If
        /// nothing matches, deviceNumber stays 0 and the first WinMM input device records.
        /// </summary>
        private void waveSource_StartRecording(int samplerate, string format, int channels, string filespec, string ID, int limit, string fileGuid)
        {
            try
            {
                AppendLog("waveSource_StartRecording Started: [" + ID + "]");
                MMDeviceEnumerator enumerator = new MMDeviceEnumerator();
                length = limit;

                int waveInDevices = WaveIn.DeviceCount;
                string tempGUID;
                int deviceNumber = 0;
                int waveInDevice = 0;
                int innerIndex = 0;
                bool deviceFound = false;

                for (waveInDevice = 0; waveInDevice < waveInDevices; waveInDevice++)
                {

                    WaveInCapabilities deviceInfo = WaveIn.GetCapabilities(waveInDevice);
                    innerIndex = 0;
                    foreach (MMDevice device in enumerator.EnumerateAudioEndPoints(DataFlow.Capture, DeviceState.Active))
                    {
                        AppendLog("InnerIndex: " + innerIndex);
                        // Braces are stripped from both sides so ID matches whether the caller
                        // sends "{guid}" or "guid".
                        tempGUID = device.ID.Split('.').Last().Replace("{", "").Replace("}", "");
                        AppendLog("tempGUID: " + tempGUID);
                        if (device.FriendlyName.StartsWith(deviceInfo.ProductName) && tempGUID == ID.Replace("{", "").Replace("}", ""))
                        {
                            AppendLog("Found match for incoming ID: " + ID + " tempGUID: " + tempGUID);
                            deviceNumber = waveInDevice;
                            deviceFound = true;
                            break;
                        }
                        innerIndex++;
                    }
                    // Leaves the outer loop on a match; innerIndex is only logged.
                    if (deviceFound) break;
                }
                Console.WriteLine(deviceNumber + "|" + waveInDevice + "|" + innerIndex);
                AppendLog(deviceNumber + "|" + waveInDevice + "|" + innerIndex);

                waveSource = new WaveInEvent
                {
                    DeviceNumber = deviceNumber
                };

                // E.g. filespec C:\rec, fileGuid abc and format MP3 give C:\rec\abc.mp3.
                var specfilepath = filespec + "\\" + fileGuid + "." + format.ToLower();
                AppendLog(filespec);
                waveSource.DataAvailable += new EventHandler<WaveInEventArgs>(waveSource_DataAvailable);
                waveSource.RecordingStopped += new EventHandler<NAudio.Wave.StoppedEventArgs>(waveSource_RecordingStopped);

                //Format
                waveSource.WaveFormat = new WaveFormat(samplerate, channels);

                // limit is in seconds, e.g. 30 gives 30000 ms; System.Timers.Timer rejects an
                // interval of zero or less, so limit must be at least 1.
                aTimer.Interval = length * 1000;
                // Only "mp3", in any case, selects the 128 kbps LAME writer; every other format
                // value writes WAV data under that extension.
                fileWriter = format.ToLower() == "mp3" ? (Stream)new LameMP3FileWriter(specfilepath, waveSource.WaveFormat, 128) : new WaveFileWriter(specfilepath, waveSource.WaveFormat);

                AppendLog("Recording....");
                waveSource.StartRecording();
                // The limit is counted from after StartRecording returns.
                aTimer.Enabled = true;
            }
            catch (Exception ex)
            {
                AppendLog("Exception in waveSource_StartRecording " + ex.Message);
                throw ex;
            }

        }

        /// <summary>
        /// Writes only BytesRecorded bytes, since the buffer can be larger than the data delivered
        /// in this event.
        /// </summary>
        private void waveSource_DataAvailable(object sender, WaveInEventArgs e)
        {
            try
            {
                if (fileWriter != null)
                {
                    fileWriter.Write(e.Buffer, 0, e.BytesRecorded);
                    var time_sec = fileWriter.Length / waveSource.WaveFormat.AverageBytesPerSecond;
                }
            }
            catch (Exception ex)
            {
                AppendLog("Exception in waveSource_DataAvailable " + ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Closing the writer is what completes the file, writing the WAV header sizes or flushing
        /// the last MP3 frames.
        /// </summary>
        private void waveSource_RecordingStopped(object sender, EventArgs e)
        {
            try
            {
                waveSource.Dispose();
                fileWriter.Close();
                fileWriter.Dispose();
                AppendLog("Record Stopped");
            }
            catch (Exception ex)
            {
                AppendLog("Exception in waveSource_RecordingStopped " + ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Looks for the WinMM output index whose ProductGuid string equals Product_GUID, so the
        /// value must be an output ID from GetAllAudioDevices; with no match, index 0 is used.
        /// Errors come back as the message text instead of "Playing".
        /// </summary>
        public string Play(string filespec, string Product_GUID, int StartOffset, int EndOffset)
        {
            try
            {
                int deviceNumber;

                MMDeviceEnumerator enumerator = new MMDeviceEnumerator();

                int waveOutDevices = WaveOut.DeviceCount;
                deviceNumber = 0;
                bool deviceFound = false;
                for (int waveOutDevice = 0; waveOutDevice < waveOutDevices; waveOutDevice++)
                {
                    WaveOutCapabilities deviceInfo = WaveOut.GetCapabilities(waveOutDevice);
                    foreach (MMDevice device in enumerator.EnumerateAudioEndPoints(DataFlow.Render, DeviceState.Active))
                    {
                        if (deviceInfo.ProductGuid.ToString() == Product_GUID)
                        {
                            deviceNumber = waveOutDevice;
                            deviceFound = true;
                            break;
                        }
                    }
                    if (deviceFound) break;
                }
                CreateInstance(Product_GUID, deviceNumber, filespec, StartOffset, EndOffset);
                return "Playing";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }

        }

        #region Player

        /// <summary>
        /// Plays the file from StartOffset to EndOffset seconds, e.g. 10 and 25 skip the first 10 s
        /// and play 15 s. Any player already registered for the same Product_GUID is stopped and
        /// removed first, so each output device plays one file at a time.
        /// </summary>
        public static void CreateInstance(string Product_GUID, int deviceNumber, string filespec, int StartOffset, int EndOffset)
        {
            try
            {
                var reader = new AudioFileReader(filespec);
                var sampleProvider = new OffsetSampleProvider(reader);
                sampleProvider.SkipOver = TimeSpan.FromSeconds(StartOffset);

                TimeSpan take_length = TimeSpan.FromSeconds(EndOffset) - TimeSpan.FromSeconds(StartOffset);
                sampleProvider.Take = take_length;

                if (players == null)
                    players = new List<WaveOutPlayer>();

                var waveOut_inst = new WaveOutEvent
                {
                    DeviceNumber = deviceNumber
                };
                // Disposes the output and the file reader when playback ends or is stopped, so a
                // replaced or stopped player releases its file.
                waveOut_inst.PlaybackStopped += (s, e) => { waveOut_inst.Dispose(); reader.Dispose(); };
                var player = players.Where(a => a.ID == Product_GUID).ToList();
                if (player.Count > 0)
                {
                    player[0].WaveOut_evnt.Stop();
                    players.Remove(player[0]);
                }

                WaveOutPlayer newPlayer = new WaveOutPlayer();
                newPlayer.ID = Product_GUID;
                newPlayer.WaveOut_evnt = waveOut_inst;
                players.Add(newPlayer);

                newPlayer.WaveOut_evnt.Init(sampleProvider);

                newPlayer.WaveOut_evnt.Play();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Stops and unregisters the player for this GUID, and its PlaybackStopped handler then
        /// disposes it; an unknown GUID is ignored.
        /// </summary>
        public void Stop(string Product_GUID)
        {
            try
            {
                var player = players.Where(a => a.ID == Product_GUID).ToList();
                if (player.Count > 0)
                {
                    player[0].WaveOut_evnt.Stop();
                    players.Remove(player[0]);
                }
            }
            catch (Exception ex)
            {
                AppendLog("Exception in Stop " + ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Pauses but keeps the player registered, so a later Stop or Play on the same GUID still
        /// finds it.
        /// </summary>
        public void Pause(string Product_GUID)
        {
            try
            {
                var player = players.Where(a => a.ID == Product_GUID).ToList();
                if (player.Count > 0)
                {
                    player[0].WaveOut_evnt.Pause();
                }
            }
            catch (Exception ex)
            {
                AppendLog("Exception in Pause " + ex.Message);
                throw ex;
            }
        }

        #endregion

        /// <summary>
        /// "wav" converts MP3 to WAV and "mp3" converts to MP3, case-insensitively; any other
        /// format does nothing and returns normally.
        /// </summary>
        public void Convert(string Filespec_In, string Filespec_Out, string format)
        {
            try
            {
                AppendLog("Audio file conversion");
                switch (format.ToLower())
                {
                    case "wav":
                        MP3ToWave(Filespec_In, Filespec_Out);
                        break;
                    case "mp3":
                        WaveToMP3(Filespec_In, Filespec_Out);
                        break;
                }
            }
            catch (Exception ex)
            {
                AppendLog("Exception in Convert " + ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// AudioFileReader decodes any format it supports, not only WAV, and the result is encoded
        /// at bitRate kbps, 128 by default.
        /// </summary>
        public static void WaveToMP3(string waveFileName, string mp3FileName, int bitRate = 128)
        {
            try
            {
                // Static methods log through a new instance because AppendLog is an instance
                // method.
                new AudioService().AppendLog("Wave to MP3");
                using (var reader = new AudioFileReader(waveFileName))
                using (var writer = new LameMP3FileWriter(mp3FileName, reader.WaveFormat, bitRate))
                    reader.CopyTo(writer);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Decodes MP3 to PCM WAV; if the input cannot be read as MP3 it is read as WAV and copied
        /// instead, and if that fails too the first MP3 error is rethrown.
        /// </summary>
        public static void MP3ToWave(string mp3FileName, string waveFileName)
        {
            try
            {
                new AudioService().AppendLog("MP3 to Wave");
                using (Mp3FileReader reader = new Mp3FileReader(mp3FileName))
                using (WaveFileWriter writer = new WaveFileWriter(waveFileName, reader.WaveFormat))
                    reader.CopyTo(writer);
            }
            catch (Exception ex)
            {
                try
                {
                    new AudioService().AppendLog(ex.Message);
                    using (WaveFileReader reader = new WaveFileReader(mp3FileName))
                    using (WaveFileWriter writer = new WaveFileWriter(waveFileName, reader.WaveFormat))
                        reader.CopyTo(writer);
                }
                catch
                {
                    throw ex;
                }
            }
        }
    }
}
