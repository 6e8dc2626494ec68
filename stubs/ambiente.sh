# Shared by ./start and tests/run: builds the stand-ins and starts them when their port is free,
# and sets what Mono needs: the pt-BR culture of the program's users, and the Windows time zone id
# that NFSeUtil asks for, mapped to its IANA zone.
export LANG=pt_BR.UTF-8
mkdir -p .run/tz
ln -sf /usr/share/zoneinfo/America/Sao_Paulo ".run/tz/E. South America Standard Time"
export TZDIR="$PWD/.run/tz"

porta_livre() { ! (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }

esperar_porta() {
    for _ in $(seq 100); do porta_livre "$1" || return 0; sleep 0.1; done
    echo "stand-in na porta $1 não respondeu" >&2; return 1
}

# iniciar_sqlserver PORTA ARQUIVO.db: the SQL Server stand-in on 127.0.0.1,PORTA.
iniciar_sqlserver() {
    porta_livre "$1" || return 0
    dotnet build stubs/SqlServer -nologo -v q > .run/build-sqlserver.log || { cat .run/build-sqlserver.log; return 1; }
    nohup dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll "$1" "$2" db/schema.sql > ".run/sqlserver-$1.log" 2>&1 &
    esperar_porta "$1"
}

# iniciar_ifoodapi PORTA: the iFood authentication stand-in on http://127.0.0.1:PORTA/.
iniciar_ifoodapi() {
    porta_livre "$1" || return 0
    dotnet build stubs/IfoodApi -nologo -v q > .run/build-ifoodapi.log || { cat .run/build-ifoodapi.log; return 1; }
    nohup dotnet stubs/IfoodApi/bin/Debug/net10.0/IfoodApi.dll "$1" > ".run/ifoodapi-$1.log" 2>&1 &
    esperar_porta "$1"
}
