#!/usr/bin/env bash
# Starts the Debian servers the store tests talk to, on 127.0.0.1, keeping their files under the
# data folder given (the one the web services stand-in uses, so the WebDAV folder can read the
# user file it writes):
#   FTP/FTPS  vsftpd    127.0.0.1:21    user gtxftp (also as corp.example\gtxftp), password gtxftp-pass, home <data>/ftp (chrooted)
#             (21 is the port the FTP panels dial: they have no port field; binding it needs root)
#   WebDAV    lighttpd  http://127.0.0.1:8752/dav/  users from <data>/online/webdav.users
# Stop them with stubs/servers/stop.sh <data folder>.
set -euo pipefail
data=$(realpath "${1:?data folder}")
mkdir -p "$data/ftp" "$data/webdav/dav" "$data/webdav-tmp" "$data/online" /var/run/vsftpd/empty
touch "$data/online/webdav.users"

id gtxftp >/dev/null 2>&1 || useradd -M -s /bin/sh gtxftp
echo 'gtxftp:gtxftp-pass' | chpasswd
usermod -d "$data/ftp" gtxftp
chown gtxftp "$data/ftp"
# vsftpd enters the home as the user: a mktemp -d data folder (mode 700) must let it pass.
chmod o+x "$data"
# The internet disk of the FTP sync logs in as domain\user: the same account under that name.
id 'corp.example\gtxftp' >/dev/null 2>&1 || useradd -M --badname -o -u "$(id -u gtxftp)" -g "$(id -g gtxftp)" -s /bin/sh 'corp.example\gtxftp'
echo 'corp.example\gtxftp:gtxftp-pass' | chpasswd
usermod -d "$data/ftp" 'corp.example\gtxftp'
cat > "$data/vsftpd.conf" <<CONF
listen=YES
listen_address=127.0.0.1
listen_port=21
background=NO
anonymous_enable=NO
local_enable=YES
write_enable=YES
local_umask=022
chroot_local_user=YES
allow_writeable_chroot=YES
pasv_enable=YES
pasv_address=127.0.0.1
pasv_min_port=40000
pasv_max_port=40100
secure_chroot_dir=/var/run/vsftpd/empty
pam_service_name=vsftpd
seccomp_sandbox=NO
ssl_enable=YES
force_local_logins_ssl=NO
force_local_data_ssl=NO
require_ssl_reuse=NO
rsa_cert_file=/etc/ssl/certs/ssl-cert-snakeoil.pem
rsa_private_key_file=/etc/ssl/private/ssl-cert-snakeoil.key
CONF
vsftpd "$data/vsftpd.conf" >"$data/vsftpd.log" 2>&1 &
echo $! > "$data/vsftpd.pid"

cat > "$data/lighttpd.conf" <<CONF
server.modules = ("mod_auth", "mod_authn_file", "mod_webdav")
server.bind = "127.0.0.1"
server.port = 8752
server.document-root = "$data/webdav"
server.upload-dirs = ("$data/webdav-tmp")
server.errorlog = "$data/lighttpd.log"
webdav.activate = "enable"
webdav.is-readonly = "disable"
auth.backend = "plain"
auth.backend.plain.userfile = "$data/online/webdav.users"
auth.require = ("/dav" => ("method" => "basic", "realm" => "Gartelix", "require" => "valid-user"))
CONF
lighttpd -D -f "$data/lighttpd.conf" >>"$data/lighttpd.log" 2>&1 &
echo $! > "$data/lighttpd.pid"

for port in 21 8752; do
  for i in $(seq 50); do (exec 3<>/dev/tcp/127.0.0.1/$port) 2>/dev/null && break; sleep 0.1; done
done
