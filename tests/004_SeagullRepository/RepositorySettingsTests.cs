using System;
using Seagull.Repository;
using Seagull.Repository.Exceptions;
using Xunit;

namespace Seagull.Tests.Repository
{
    /// <summary>Settings taken from URIs, and the choice of repository by URI prefix.</summary>
    public class RepositorySettingsTests
    {
        [Fact]
        public void Settings_FromUriTakeUserPasswordHostAndPort()
        {
            RepositorySettings settings = RepositorySettings.FromUri(new Uri("sftp://us%40er:p%3Ass@host.example:2222/x"));
            Assert.Equal("us@er", settings.Authorization.UserName);
            Assert.Equal("p:ss", settings.Authorization.Password.Value);
            Assert.Equal("host.example", settings.Connection.Server);
            Assert.Equal(2222, settings.Connection.Port);

            var empty = new RepositorySettings { Authorization = null, Connection = null };
            empty.MergeUriSettings(new Uri("ftp://host/x"));
            Assert.Equal(string.Empty, empty.Authorization.Password.Value);
            Assert.Equal(21, empty.Connection.Port);
        }

        [Fact]
        public void Repository_DropboxUriIsACloudAccount()
        {
            var error = Assert.Throws<RepositoryException>(() => Seagull.Repository.Repository.CreateInstance("dropbox://no-such-account/folder", null));
            Assert.Contains("no-such-account", error.Message);
        }
    }
}
