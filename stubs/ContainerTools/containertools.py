#!/usr/bin/env python3
"""Stands in for the docker, docker-compose and kubectl commands the resolver's sandbox code runs (no
container engine or cluster on these machines). What compose files and manifests start is kept in
$CONTAINER_TOOLS_STATE/state.json (default <temp>/container-tools-stub); `ps`, `get pods`, `get event`
answer from it, and `exec` runs the command here, on this machine, if its container was started."""
import json, os, re, subprocess, sys, tempfile, uuid

STATE = os.path.join(os.environ.get('CONTAINER_TOOLS_STATE') or os.path.join(tempfile.gettempdir(), 'container-tools-stub'), 'state.json')
NAME = re.compile(r'^[a-z0-9]([-a-z0-9.]*[a-z0-9])?$')


def load():
    if not os.path.exists(STATE):
        return {'containers': [], 'pods': [], 'events': []}
    with open(STATE) as f:
        return json.load(f)


def save(state):
    os.makedirs(os.path.dirname(STATE), exist_ok=True)
    with open(STATE, 'w') as f:
        json.dump(state, f, indent=1)


def fail(message, code=1):
    print(message, file=sys.stderr)
    sys.exit(code)


def scalar(text):
    if text[:1] == '[' and text[-1:] == ']':
        return [scalar(t.strip()) for t in text[1:-1].split(',') if t.strip()]
    return text[1:-1] if len(text) > 1 and text[0] == text[-1] and text[0] in '"\'' else text


def parse_yaml(text):
    """The block mappings, block sequences and scalars of one YAML document."""
    rows = [(len(l) - len(l.lstrip(' ')), l.strip()) for l in text.splitlines() if l.strip() and not l.strip().startswith('#')]

    def node(i, indent):
        if rows[i][1].startswith('-'):
            items = []
            while i < len(rows) and rows[i][0] == indent and rows[i][1].startswith('-'):
                rest = rows[i][1][1:].strip()
                if not rest:
                    value, i = node(i + 1, rows[i + 1][0])
                elif re.match(r'^[\w.\-"]+:( |$)', rest):
                    rows[i] = (indent + 2, rest)
                    value, i = node(i, indent + 2)
                else:
                    value, i = scalar(rest), i + 1
                items.append(value)
            return items, i
        mapping = {}
        while i < len(rows) and rows[i][0] == indent and not rows[i][1].startswith('-'):
            key, _, rest = rows[i][1].partition(':')
            key, rest, i = scalar(key.strip()), rest.strip(), i + 1
            if rest:
                mapping[key] = scalar(rest)
            elif i < len(rows) and (rows[i][0] > indent or rows[i][1].startswith('-') and rows[i][0] == indent):
                mapping[key], i = node(i, rows[i][0])
            else:
                mapping[key] = None
        return mapping, i

    return node(0, rows[0][0])[0] if rows else {}


def options(args, with_value):
    """Splits args into {option: [values]} and the positional rest."""
    found, rest, i = {}, [], 0
    while i < len(args):
        arg = args[i]
        if arg.startswith('-') and arg in with_value:
            found.setdefault(arg, []).append(args[i + 1] if i + 1 < len(args) else '')
            i += 2
            continue
        if arg.startswith('-') and '=' in arg and arg.split('=', 1)[0] in with_value:
            name, value = arg.split('=', 1)
            found.setdefault(name, []).append(value)
        elif arg.startswith('-'):
            found.setdefault(arg, []).append('')
        else:
            rest.append(arg)
        i += 1
    return found, rest


def run_here(command):
    sys.exit(subprocess.call(command))


def compose(args):
    opts, rest = options(args, {'-p', '-f'})
    project = opts.get('-p', [os.path.basename(os.getcwd())])[0]
    state = load()
    if rest[:1] == ['up']:
        for file in opts.get('-f', []):
            with open(file) as f:
                services = parse_yaml(f.read()).get('services') or {}
            for service, spec in services.items():
                name = (spec or {}).get('container_name') or f'{project}_{service}_1'
                if any(c['name'] == name for c in state['containers']):
                    fail(f'Error response from daemon: Conflict. The container name "/{name}" is already in use')
                state['containers'].append({'id': uuid.uuid4().hex[:12], 'name': name, 'image': (spec or {}).get('image') or '',
                                            'labels': {'com.docker.compose.project': project, 'com.docker.compose.service': service},
                                            'status': 'running', 'execs': []})
                print(f'Creating {name} ... done', file=sys.stderr)
    else:
        fail(f'docker-compose stand-in: unsupported command {rest}')
    save(state)


def docker(args):
    state = load()
    if args[:1] == ['ps']:
        opts, _ = options(args[1:], {'-f', '--filter'})
        selected = state['containers']
        for condition in opts.get('-f', []) + opts.get('--filter', []):
            key, _, value = condition.partition('=')
            if key == 'name':
                selected = [c for c in selected if value in c['name']]
            elif key == 'status':
                selected = [c for c in selected if c['status'] == value]
            elif key == 'label':
                label, _, wanted = value.partition('=')
                selected = [c for c in selected if label in c['labels'] and (not wanted or c['labels'][label] == wanted)]
        for c in selected:
            print(c['id'])
    elif args[:1] == ['exec']:
        i = 1
        while i < len(args) and args[i].startswith('-'):
            i += 2 if args[i] in ('-u', '-e', '-w') else 1
        if len(args) - i < 2:
            fail("\"docker exec\" requires at least 2 arguments.")
        container = next((c for c in state['containers'] if args[i] in (c['id'], c['name'])), None)
        if container is None:
            fail(f'Error response from daemon: No such container: {args[i]}')
        container['execs'].append(args[i + 1:])
        save(state)
        run_here(args[i + 1:])
    else:
        fail(f'docker stand-in: unsupported command {args[:1]}')


def kubectl(args):
    opts, rest = options(args, {'-n', '-f', '-o', '-l', '-c'})
    namespace = opts.get('-n', ['default'])[0]
    state = load()
    if rest[:1] == ['apply']:
        apply(state, opts.get('-f', []))
    elif rest[:2] in (['get', 'pods'], ['get', 'pod']):
        pods = [p for p in state['pods'] if p['namespace'] == namespace]
        for selector in opts.get('-l', []):
            key, _, value = selector.partition('=')
            pods = [p for p in pods if p['labels'].get(key) == value]
        if len(rest) > 2:
            pods = [p for p in pods if p['name'] == rest[2]]
            if not pods:
                fail(f'Error from server (NotFound): pods "{rest[2]}" not found')
        print(' '.join('true' for p in pods for _ in p['containers']))  # -o jsonpath={..status.containerStatuses..ready}
    elif rest[:2] in (['get', 'event'], ['get', 'events']):
        print('LAST SEEN   TYPE     REASON   OBJECT   MESSAGE')
        for e in state['events']:
            if e['namespace'] == namespace:
                print(f"0s   Normal   {e['reason']}   {e['object']}   {e['message']}")
    elif rest[:1] == ['exec']:
        command = args[args.index('--') + 1:] if '--' in args else []
        target = rest[1] if len(rest) > 1 else ''
        pods = [p for p in state['pods'] if p['namespace'] == namespace and
                (p['name'] == target or target.startswith('job/') and p['labels'].get('job-name') == target[4:])]
        if not pods or not command:
            fail(f'Error from server (NotFound): pods "{target}" not found')
        container = opts.get('-c', [pods[0]['containers'][0]])[0]
        if container not in pods[0]['containers']:
            fail(f'error: unable to upgrade connection: container not found ("{container}")')
        run_here(command)
    else:
        fail(f'kubectl stand-in: unsupported command {rest}')


def apply(state, files):
    for file in files:
        with open(file) as f:
            documents = [parse_yaml(d) for d in re.split(r'^---\s*$', f.read(), flags=re.M)]
        for doc in filter(None, documents):
            kind, meta = doc.get('kind', ''), doc.get('metadata') or {}
            name, namespace = meta.get('name') or '', meta.get('namespace') or 'default'
            spec = doc.get('spec') or {}
            if kind != 'Job':
                fail(f'kubectl stand-in: unsupported kind {kind}')
            pod_spec = (spec.get('template') or {}).get('spec') or {}
            containers = [c.get('name') or '' for c in pod_spec.get('containers') or []]
            for value in [name] + containers:
                if not NAME.match(value):
                    fail(f'The {kind} "{name}" is invalid: name: Invalid value: "{value}": must be a lowercase RFC 1123 name')
            pod = f'{name}-{uuid.uuid4().hex[:5]}'
            state['pods'].append({'name': pod, 'namespace': namespace, 'labels': {'job-name': name}, 'containers': containers})
            state['events'].append({'namespace': namespace, 'reason': 'SuccessfulCreate', 'object': f'job/{name}', 'message': f'Created pod: {pod}'})
            state['events'] += [{'namespace': namespace, 'reason': 'Started', 'object': f'pod/{pod}', 'message': f'Started container {c}'} for c in containers]
            print(f'job.batch/{name} created')
    save(state)


if __name__ == '__main__':
    {'docker': docker, 'docker-compose': compose, 'kubectl': kubectl}[sys.argv[1]](sys.argv[2:])
