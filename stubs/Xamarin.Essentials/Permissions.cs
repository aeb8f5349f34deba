// Stand-in for Xamarin.Essentials' Permissions (the library is not usable here): the phone's owner
// answers every request with OwnerAnswer (set by the phone stand-in); the answer is remembered.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum PermissionStatus
    {
        Unknown = 0,
        Denied = 1,
        Disabled = 2,
        Granted = 3,
        Restricted = 4
    }

    public static class Permissions
    {
        static readonly Dictionary<Type, PermissionStatus> answers = new Dictionary<Type, PermissionStatus>();
        static PermissionStatus ownerAnswer = PermissionStatus.Granted;

        // What the owner answers. Changing it is the owner changing the setting: the phone forgets
        // the earlier answers, so the app asks again.
        internal static PermissionStatus OwnerAnswer
        {
            get => ownerAnswer;
            set
            {
                lock (answers)
                {
                    ownerAnswer = value;
                    answers.Clear();
                }
            }
        }

        public abstract class BasePermission
        {
        }

        public class Camera : BasePermission
        {
        }

        // Unknown until the app has asked.
        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new()
        {
            lock (answers)
            {
                return Task.FromResult(answers.TryGetValue(typeof(TPermission), out var status) ? status : PermissionStatus.Unknown);
            }
        }

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
        {
            lock (answers)
            {
                answers[typeof(TPermission)] = ownerAnswer;
                return Task.FromResult(ownerAnswer);
            }
        }

        // As on Android: true once the owner has denied it.
        public static bool ShouldShowRationale<TPermission>() where TPermission : BasePermission, new()
        {
            lock (answers)
            {
                return answers.TryGetValue(typeof(TPermission), out var status) && status == PermissionStatus.Denied;
            }
        }
    }
}
