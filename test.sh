#!/usr/bin/env bash
# Installs what is missing from Debian's packages, starts MariaDB, PostgreSQL and the MongoDB stand-in
# on 127.0.0.1, builds the solution and runs the tests. Ends with "N passed, N failed".
set -euo pipefail
cd "$(dirname "$0")"

need=()
for pkg in mono-complete mariadb-server postgresql; do
    dpkg -s "$pkg" >/dev/null 2>&1 || need+=("$pkg")
done
if [ ${#need[@]} -gt 0 ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${need[@]}" >/dev/null
fi

DB=bralezo_test
DB_USER=bralezo
DB_PASSWORD=bralezo_pw
MONGO_PORT=27117

# MariaDB (for the MySQL class)
if ! mysqladmin ping >/dev/null 2>&1; then
    service mariadb start >/dev/null
fi
mysql -uroot <<SQL
CREATE DATABASE IF NOT EXISTS $DB CHARACTER SET utf8mb4;
CREATE USER IF NOT EXISTS '$DB_USER'@'127.0.0.1' IDENTIFIED BY '$DB_PASSWORD';
CREATE USER IF NOT EXISTS '$DB_USER'@'localhost' IDENTIFIED BY '$DB_PASSWORD';
GRANT ALL ON $DB.* TO '$DB_USER'@'127.0.0.1';
GRANT ALL ON $DB.* TO '$DB_USER'@'localhost';
SQL

# PostgreSQL (behind the Oracle.DataAccess stand-in)
if ! pg_lsclusters -h | grep -q online; then
    pg_ctlcluster "$(pg_lsclusters -h | awk 'NR==1{print $1}')" main start
fi
for _ in $(seq 30); do pg_isready -h 127.0.0.1 -q && break; sleep 1; done
su postgres -c "psql -q -v ON_ERROR_STOP=1" <<SQL
DO \$\$ BEGIN
  IF NOT EXISTS (SELECT FROM pg_roles WHERE rolname = '$DB_USER') THEN
    CREATE ROLE $DB_USER LOGIN PASSWORD '$DB_PASSWORD';
  END IF;
END \$\$;
SQL
su postgres -c "psql -tAc \"SELECT 1 FROM pg_database WHERE datname = '$DB'\"" | grep -q 1 \
    || su postgres -c "createdb -O $DB_USER $DB"

dotnet build Bralezo.sln -v q -nologo "-clp:ErrorsOnly;NoSummary"

# MongoDB stand-in (for GridFS)
mono stubs/MongoServer/bin/Debug/net48/MongoServer.exe $MONGO_PORT &
MONGO_PID=$!
trap 'kill $MONGO_PID 2>/dev/null || true' EXIT
for _ in $(seq 40); do (exec 3<>/dev/tcp/127.0.0.1/$MONGO_PORT) 2>/dev/null && break; sleep 0.5; done

export BRALEZO_MYSQL="Server=127.0.0.1;Port=3306;Database=$DB;Uid=$DB_USER;Pwd=$DB_PASSWORD;SslMode=None;CharSet=utf8mb4"
export BRALEZO_ORACLE="Data Source=127.0.0.1:5432/$DB;User Id=$DB_USER;Password=$DB_PASSWORD"
export BRALEZO_MONGO="mongodb://127.0.0.1:$MONGO_PORT/$DB"

set +e
dotnet test tests/Bralezo.Tests/Bralezo.Tests.csproj --no-build 2>&1 | tee /tmp/bralezo-test.log
status=${PIPESTATUS[0]}
set -e
summary=$(grep -E "(Passed|Failed)!" /tmp/bralezo-test.log | tail -1)
passed=$(sed -E 's/.*Passed: *([0-9]+).*/\1/' <<<"$summary")
failed=$(sed -E 's/.*Failed: *([0-9]+).*/\1/' <<<"$summary")
echo "${passed:-0} passed, ${failed:-0} failed"
exit $status
