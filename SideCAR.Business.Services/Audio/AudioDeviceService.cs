/*
 * Checks whether an audio device has assigned tasks by delegating to a repository created once per
 * service instance.
 */
using SideCAR.Data.Repositories.Audio;
using System;

namespace SideCAR.Business.Services.Audio
{
    public class AudioDeviceService
    {
        /// <summary>
        /// Protected, so subclasses query through the same repository instance.
        /// </summary>
        protected AudioDeviceRepository audioDeviceRepository;

        public AudioDeviceService(string connectionString)
        {
            audioDeviceRepository = new AudioDeviceRepository(connectionString);
        }

        public Boolean AudioDeviceHasAssignedTasks(string channelId)
        {
            return audioDeviceRepository.TasksExistForAudioDevice(channelId);
        }

    }
}
