#!/usr/bin/env python3
"""Stand-in for SQL Server, so that the project runs where no SQL Server does. Not a database server.

python3 stubs/sqlserver.py PORT listens on 127.0.0.1:PORT and speaks just enough of the TDS protocol
for System.Data.SqlClient (no encryption, any login). It loads db/schema.sql into an in-memory sqlite3
database and runs the stored procedure that each RPC request names, with the parameters bound by
name, sending back its rows and its return value. It translates only the T-SQL forms that
db/schema.sql uses: an identity column, `= null` parameter defaults, `if` before a `return`, `return`
and `scope_identity()`; each procedure statement stands on a line of its own."""
import os, re, socketserver, sqlite3, struct, sys, threading

COLLATION = bytes.fromhex('0904d00034')  # SQL_Latin1_General_CP1_CI_AS, code page 1252
db = sqlite3.connect(':memory:', check_same_thread=False, isolation_level=None)
lock = threading.Lock()
procedures = {}


def translate(sql):
    sql = re.sub(r'(?i)\bint\s+identity\s+primary\s+key\b', 'integer primary key', sql)
    return re.sub(r'(?i)\bscope_identity\(\)', 'last_insert_rowid()', sql)


def load(path):
    with open(path) as f:
        batches = re.split(r'(?im)^\s*go\s*$', f.read())
    for batch in batches:
        m = re.match(r'(?is)\s*create\s+proc(?:edure)?\s+(\w+)(.*?)\bas\b(.*)', batch)
        if m:
            # Each parameter's name, and whether it is declared "= null" (the only default used).
            declared = re.findall(r'(?i)@(\w+)[^,=]*(=\s*null)?', m[2])
            procedures[m[1].lower()] = ({n.lower(): bool(default) for n, default in declared}, m[3])
        elif batch.strip():
            db.executescript(translate(batch))


def run(name, args):
    """Runs a procedure's body; gives back its result sets and its return value."""
    if name.lower() not in procedures:
        raise LookupError(f"Could not find stored procedure '{name}'.")
    declared, body = procedures[name.lower()]
    for parameter, has_default in declared.items():
        if parameter not in args:
            if not has_default:
                raise LookupError(f"Procedure or function '{name}' expects parameter '@{parameter}', which was not supplied.")
            args[parameter] = None
    sets = []
    for statement in body.splitlines():
        statement = translate(statement.strip())
        m = re.match(r'(?is)if\s+(.+)\s+(return\b.*)', statement)
        if m:
            if not db.execute('select ' + m[1], args).fetchone()[0]:
                continue
            statement = m[2]
        if re.match(r'(?i)return\b', statement):
            return sets, int(db.execute('select ' + statement[6:], args).fetchone()[0])
        if statement:
            cursor = db.execute(statement, args)
            if cursor.description:
                sets.append(([d[0] for d in cursor.description], cursor.fetchall()))
    return sets, 0


def done(token, status, count=0):
    return struct.pack('<BHHQ', token, status, 0, count)


def token(kind, body):
    return struct.pack('<BH', kind, len(body)) + body


def b_varchar(text):
    data = text.encode('utf-16le')
    return bytes([len(data) // 2]) + data


def column_metadata(names):
    # Every column goes as a nullable NVARCHAR(MAX).
    return b'\x81' + struct.pack('<H', len(names)) + b''.join(
        struct.pack('<IHBH', 0, 1, 0xE7, 0xFFFF) + COLLATION + b_varchar(n) for n in names)


def row(values):
    out = b'\xd1'
    for v in values:
        if v is None:
            out += b'\xff' * 8
        else:
            data = str(v).encode('utf-16le')
            out += struct.pack('<Q', len(data)) + (struct.pack('<I', len(data)) + data if data else b'') + b'\0' * 4
    return out


def error(message):
    text = message.encode('utf-16le')
    return token(0xAA, struct.pack('<IBBH', 50000, 1, 16, len(text) // 2) + text + b'\0\0' + struct.pack('<I', 1))


def parameters(d, i):
    """Reads the RPC parameters from offset i: a dict of their names, without '@', to values."""
    args = {}
    while i < len(d):
        n = d[i]
        name = d[i + 1:i + 1 + 2 * n].decode('utf-16le').lstrip('@').lower()
        status, kind = d[i + 1 + 2 * n], d[i + 2 + 2 * n]
        i += 3 + 2 * n
        if kind == 0x26:  # int
            size = d[i + 1]
            value = int.from_bytes(d[i + 2:i + 2 + size], 'little', signed=True) if size else None
            i += 2 + size
        elif kind == 0xA7:  # varchar
            size, = struct.unpack_from('<H', d, i + 7)
            value = None if size == 0xFFFF else d[i + 9:i + 9 + size].decode('cp1252')
            i += 9 + (0 if value is None else size)
        elif kind == 0x63:  # ntext
            size, = struct.unpack_from('<I', d, i + 9)
            value = None if size == 0xFFFFFFFF else d[i + 13:i + 13 + size].decode('utf-16le')
            i += 13 + (0 if value is None else size)
        else:
            raise ValueError(f'parameter type {kind:#x} is not served')
        if not status & 0x02:  # 0x02 asks for the default: the caller left the value null
            args[name] = value
    return args


def rpc(d):
    i = struct.unpack_from('<I', d)[0]  # past ALL_HEADERS
    n, = struct.unpack_from('<H', d, i)
    name = d[i + 2:i + 2 + 2 * n].decode('utf-16le')
    try:
        args = parameters(d, i + 4 + 2 * n)
        with lock:
            sets, status = run(name, args)
    except Exception as e:
        return error(str(e)) + done(0xFE, 0x02)
    out = b''
    for names, rows in sets:
        out += column_metadata(names) + b''.join(map(row, rows)) + done(0xFF, 0x11, len(rows))
    return out + b'\x79' + struct.pack('<i', status) + done(0xFE, 0)


PRELOGIN = struct.pack('>BHHBHHB', 0, 11, 6, 1, 17, 1, 0xFF) + bytes([16, 0, 0, 0, 0, 0]) + b'\x02'
LOGIN = (token(0xE3, b'\x07\x05' + COLLATION + b'\x00')
         + token(0xAD, b'\x01' + bytes.fromhex('74000004') + b_varchar('sqlserver.py') + bytes([16, 0, 0, 0]))
         + done(0xFD, 0))


class Connection(socketserver.StreamRequestHandler):
    def handle(self):
        while True:
            kind, data = None, b''
            while True:  # a message is the packets up to the one with status bit 0x01
                head = self.rfile.read(8)
                if len(head) < 8:
                    return
                kind = kind or head[0]
                data += self.rfile.read(struct.unpack('>H', head[2:4])[0] - 8)
                if head[1] & 1:
                    break
            if kind in (0x12, 0x10, 0x03):  # PRELOGIN, LOGIN7, RPC
                out = PRELOGIN if kind == 0x12 else LOGIN if kind == 0x10 else rpc(data)
            else:
                out = error(f'message type {kind:#x} is not served') + done(0xFD, 0x02)
            for n, at in enumerate(range(0, len(out), 4088)):
                chunk = out[at:at + 4088]
                last = at + 4088 >= len(out)
                self.wfile.write(struct.pack('>BBHHBB', 4, last, len(chunk) + 8, 0, (n + 1) % 256, 0) + chunk)


if __name__ == '__main__':
    load(os.path.join(os.path.dirname(os.path.abspath(__file__)), '..', 'db', 'schema.sql'))
    socketserver.ThreadingTCPServer.allow_reuse_address = True
    socketserver.ThreadingTCPServer.daemon_threads = True
    socketserver.ThreadingTCPServer(('127.0.0.1', int(sys.argv[1])), Connection).serve_forever()
