/*
 * Serializable email settings: sender password, SMTP server, sender address and two more
 * addresses, with a copy constructor for building from defaults.
 */
using System;
using Settings;
using UnityEngine;
using UnityEngine.Networking;
using Session.UnityRemoteConfig;

namespace Session.UnityRemoteConfig
{
    [Serializable]
    public class EmailConfig
    {
        /// <summary>
        /// Copies field by field, so changes to the copy leave the source untouched.
        /// </summary>
        public EmailConfig(EmailConfig co)
        {
            passwordSender = co.passwordSender;
            smtpServer = co.smtpServer;
            sender_email = co.sender_email;
            email2 = co.email2;
            email1 = co.email1;
        }

        [Header("Send Email")] public string passwordSender;
        public string smtpServer;
        public string sender_email;

        public string email2;
        public string email1;
    }
}
