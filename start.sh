#!/bin/bash
# Installs what is missing, makes the mailboxes, builds and starts postfix, dovecot,
# the Mono ASP.NET host and nginx on 127.0.0.1:8080. Safe to run again while they run.
set -e
ROOT=$(cd "$(dirname "$0")" && pwd)

if ! command -v fastcgi-mono-server4 nginx postfix dovecot >/dev/null || ! test -x /usr/lib/dovecot/pop3; then
	echo "postfix postfix/main_mailer_type select Local only" | debconf-set-selections
	apt-get update -q
	DEBIAN_FRONTEND=noninteractive apt-get install -y -q mono-fastcgi-server4 nginx-light postfix dovecot-pop3d
fi

# The mailboxes: the one in src/Web.config and a second one to copy mail to
for user in mobile:mobilepass copy:copypass; do
	id "${user%%:*}" >/dev/null 2>&1 || useradd -m "${user%%:*}"
	echo "$user" | chpasswd
done

dotnet build "$ROOT/src/BackEnd.csproj" -nologo -v q

postfix status >/dev/null 2>&1 || postfix start
pgrep -x dovecot >/dev/null || dovecot -c "$ROOT/conf/dovecot.conf" >>/var/log/dovecot.log 2>&1
if ! pgrep -f fastcgi-mono-server4 >/dev/null; then
	nohup fastcgi-mono-server4 /applications=/:"$ROOT/src" /socket=tcp:127.0.0.1:9000 >/var/log/backend-mono.log 2>&1 &
fi

cat > /etc/nginx/conf.d/backend.conf <<CONF
server {
	listen 127.0.0.1:8080;
	root $ROOT/src;
	location / {
		include /etc/nginx/fastcgi_params;
		fastcgi_param PATH_INFO "";
		fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
		fastcgi_pass 127.0.0.1:9000;
	}
}
CONF
if pgrep -x nginx >/dev/null; then nginx -s reload; else nginx; fi

for i in $(seq 90); do
	curl -sf -o /dev/null http://127.0.0.1:8080/client.aspx && echo "Up: http://127.0.0.1:8080/" && exit 0
	sleep 2
done
echo "The site did not answer; see /var/log/backend-mono.log" >&2
exit 1
